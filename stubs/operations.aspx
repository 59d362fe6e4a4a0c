<%-- Stand-in for SharePoint 2010's Central Administration operations page. --%>
<%@ Page Language="C#" %>
<html>
<head><title>Operations</title></head>
<body>
  <h1>Operations</h1>
  <ul>
    <li><a href="TimerjobCreation.aspx">Create a timer job</a></li>
    <li><a href="TimerjobSettings.aspx">Timer job settings</a></li>
  </ul>
</body>
</html>
