<%@ Page Language="C#" Inherits="TALDEVO.Timerjobs.PagesCode.TimerjobSettings, TALDEVO.Timerjobs" %>
<html>
<head><title>Timer job settings</title></head>
<body>
<form id="form1" runat="server">
  <h1>Timer job settings</h1>
  <p><asp:Literal ID="ErrorMessageLiteral" runat="server" /></p>
  <p>Job: <asp:DropDownList ID="ddlTimerjobs" runat="server" AutoPostBack="true" /></p>
  <p>Schedule: <asp:Label ID="lblSchedule" runat="server" /></p>
  <asp:PlaceHolder ID="PlaceHolderProperties" runat="server" />
  <p>New schedule:
    <asp:DropDownList ID="ddlPickSchedule" runat="server" AutoPostBack="true">
      <asp:ListItem Value="" Text="(keep the current schedule)" />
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
  <asp:Button ID="btnSave" runat="server" Text="Save" />
  <asp:Button ID="btnRunNow" runat="server" Text="Run now" />
  <asp:Button ID="btnDelete" runat="server" Text="Delete" />
</form>
</body>
</html>
