// Stand-in for SharePoint 2010's Central Administration page base and farm log: only the members
// that the project's files call.
using System;
using System.IO;
using System.Web.UI;

namespace Microsoft.SharePoint.ApplicationPages
{
    public class GlobalAdminPageBase : Page
    {
        protected void RedirectToOperationsPage()
        {
            Response.Redirect("/_admin/operations.aspx");
        }
    }
}

namespace Microsoft.Office.Server.Diagnostics
{
    /// <summary>
    ///     The farm log is LOGS/ULS.log in the site's folder.
    /// </summary>
    public static class PortalLog
    {
        public static void LogString(string message)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LOGS");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "ULS.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
