// Stand-in for SharePoint 2010 (Microsoft.SharePoint.Administration): only the members that the
// project's files call. The timer service that runs jobs on their schedule is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public enum SPJobLockType { Job }

    public class SPService { }

    public class SPServer { }

    public class SPWebApplication
    {
        private readonly SPSiteCollection sites = new SPSiteCollection();
        private readonly SPJobDefinitionCollection jobDefinitions = new SPJobDefinitionCollection();

        public SPSiteCollection Sites { get { return sites; } }

        public SPJobDefinitionCollection JobDefinitions { get { return jobDefinitions; } }
    }

    public class SPAdministrationWebApplication : SPWebApplication
    {
        internal const string SiteUrl = "/";

        private static readonly SPAdministrationWebApplication local = new SPAdministrationWebApplication();

        private SPAdministrationWebApplication()
        {
            Sites.Add(SiteUrl, new SPSite(this));
        }

        public static SPAdministrationWebApplication Local { get { return local; } }
    }

    public class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly List<SPJobDefinition> jobs = new List<SPJobDefinition>();

        public SPJobDefinition this[Guid id] { get { return jobs.Find(job => job.Id == id); } }

        internal void Add(SPJobDefinition job)
        {
            if (!jobs.Contains(job))
                jobs.Add(job);
        }

        internal void Remove(SPJobDefinition job)
        {
            jobs.Remove(job);
        }

        public IEnumerator<SPJobDefinition> GetEnumerator()
        {
            return jobs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    ///     A job registered on a web application. No public fields: the pages list a job type's
    ///     public fields as its properties.
    /// </summary>
    public class SPJobDefinition
    {
        private readonly SPWebApplication webApplication;

        public SPJobDefinition()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Unlike SharePoint, which keeps service, server and lock type, this stub keeps only the
        /// name and leaves the web application null, which Update and Delete depend on.
        /// </summary>
        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType)
            : this()
        {
            Name = name;
        }

        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
            : this()
        {
            Name = name;
            this.webApplication = webApplication;
        }

        public string Name { get; private set; }
        public string Title { get; set; }
        public Guid Id { get; private set; }
        public SPSchedule Schedule { get; set; }

        public virtual void Execute(Guid targetInstanceId) { }

        /// <summary>
        /// Adds the job once to its web application's in-memory list, where SharePoint saves it in
        /// the farm configuration.
        /// </summary>
        public void Update()
        {
            webApplication.JobDefinitions.Add(this);
        }

        public void Delete()
        {
            webApplication.JobDefinitions.Remove(this);
        }
    }
}
