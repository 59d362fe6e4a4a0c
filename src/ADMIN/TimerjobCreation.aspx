<%@ Page Language="C#" Inherits="TALDEVO.Timerjobs.PagesCode.TimerjobCreation, TALDEVO.Timerjobs" %>
<html>
<head><title>Create a timer job</title></head>
<body>
<form id="form1" runat="server">
  <h1>Create a timer job</h1>
  <p><asp:Literal ID="ErrorMessageLiteral" runat="server" /></p>
  <p>Name: <asp:TextBox ID="txtJobName" runat="server" /></p>
  <p>Type: <asp:DropDownList ID="ddlTimerjobTypes" runat="server" AutoPostBack="true" /></p>
  <asp:PlaceHolder ID="PlaceHolderProperties" runat="server" />
  <p>Schedule:
    <asp:DropDownList ID="ddlPickSchedule" runat="server" AutoPostBack="true">
      <asp:ListItem Value="PlaceHolderScheduleMinutely" Text="Every N minutes" />
      <asp:ListItem Value="PlaceHolderScheduleHourly" Text="Hourly" />
      <asp:ListItem Value="PlaceHolderScheduleDaily" Text="Daily" />
    </asp:DropDownList>
  </p>
  <asp:PlaceHolder ID="PlaceHolderSchedules" runat="server">
    <asp:PlaceHolder ID="PlaceHolderScheduleMinutely" runat="server">
      <p>Every <asp:TextBox ID="txtScheduleMinutelyInterval" runat="server" /> minutes</p>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="PlaceHolderScheduleHourly" runat="server">
      <p>Every hour at minute <asp:TextBox ID="txtScheduleHourlyInterval" runat="server" /></p>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="PlaceHolderScheduleDaily" runat="server">
      <p>Every day at hour <asp:TextBox ID="txtScheduleDailyHour" runat="server" />
        minute <asp:TextBox ID="txtScheduleDailyMinute" runat="server" /></p>
    </asp:PlaceHolder>
  </asp:PlaceHolder>
  <asp:Button ID="btnCreate" runat="server" Text="Create" />
</form>
</body>
</html>
