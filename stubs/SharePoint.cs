// Stand-in for SharePoint 2010 (Microsoft.SharePoint): only the members that the project's files
// call. One farm, kept in memory for the life of the web process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    ///     The admin pages always run in the root web of the Central Administration site.
    /// </summary>
    public class SPContext
    {
        /// <summary>
        /// Each call builds a new context that points at the Central Administration root web
        /// whatever the request, unlike SharePoint's per-request context.
        /// </summary>
        public static SPContext Current { get { return new SPContext(); } }

        public SPWeb Web
        {
            get { return SPAdministrationWebApplication.Local.Sites[SPAdministrationWebApplication.SiteUrl].RootWeb; }
        }
    }

    public class SPSiteCollection
    {
        private readonly Dictionary<string, SPSite> sites = new Dictionary<string, SPSite>();

        internal void Add(string url, SPSite site)
        {
            sites.Add(url, site);
        }

        public SPSite this[string url] { get { return sites[url]; } }
    }

    public class SPSite : IDisposable
    {
        private readonly StringDictionary rootWebProperties = new StringDictionary();

        internal SPSite(SPWebApplication webApplication)
        {
            WebApplication = webApplication;
        }

        public SPWebApplication WebApplication { get; private set; }

        public SPWeb RootWeb { get { return new SPWeb(this, rootWebProperties); } }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        private readonly StringDictionary storedProperties;
        private SPPropertyBag properties;

        internal SPWeb(SPSite site, StringDictionary storedProperties)
        {
            Site = site;
            this.storedProperties = storedProperties;
        }

        public SPSite Site { get; private set; }

        public SPPropertyBag Properties
        {
            get { return properties ?? (properties = new SPPropertyBag(storedProperties)); }
        }

        public void Dispose() { }
    }

    /// <summary>
    ///     A copy of its web's stored properties; keys are case-insensitive and come back lower-case.
    /// </summary>
    public class SPPropertyBag : StringDictionary
    {
        private readonly StringDictionary stored;

        internal SPPropertyBag(StringDictionary stored)
        {
            this.stored = stored;
            foreach (DictionaryEntry entry in stored)
                Add((string)entry.Key, (string)entry.Value);
        }

        /// <summary>
        /// Writes the bag back to the in-memory store only, so values last as long as the web
        /// process, where SharePoint saves them in the content database.
        /// </summary>
        public void Update()
        {
            stored.Clear();
            foreach (DictionaryEntry entry in this)
                stored.Add((string)entry.Key, (string)entry.Value);
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>
        /// Runs the delegate under the caller's identity with no elevation, unlike SharePoint,
        /// which runs it as the application pool account.
        /// </summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    public abstract class SPSchedule { }

    public class SPMinuteSchedule : SPSchedule
    {
        public int BeginSecond { get; set; }
        public int EndSecond { get; set; }
        public int Interval { get; set; }

        public override string ToString()
        {
            return "every " + Interval + " minutes";
        }
    }

    public class SPHourlySchedule : SPSchedule
    {
        public int BeginMinute { get; set; }
        public int EndMinute { get; set; }

        public override string ToString()
        {
            return "hourly at minute " + BeginMinute;
        }
    }

    public class SPDailySchedule : SPSchedule
    {
        public int BeginHour { get; set; }
        public int BeginMinute { get; set; }
        public int BeginSecond { get; set; }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }
        public int EndSecond { get; set; }

        public override string ToString()
        {
            return string.Format("daily at {0:00}:{1:00}:{2:00}", BeginHour, BeginMinute, BeginSecond);
        }
    }
}

// The project's files name these namespaces in a using; each needs one type to exist.
namespace Microsoft.SharePoint.Utilities { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.WebControls { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.ApplicationPages.Administration { internal static class NamespaceMarker { } }
