using System;
using System.Reflection;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

using TALDEVO.Timerjobs.Utilitys;

namespace TALDEVO.Timerjobs.JobDefenitions
{
    /// <summary>
    ///     This is a dummy timerjob to test the timerjob functionality (registration, update and deletion)
    /// </summary>
    public class DummyJob : SPJobDefinition
    {
        #region Fields

        //A sample "property" for testing purposes
        public string dummyProperty = string.Empty;

        //The default title for our jobDef
        private const string JobDefinitionTitle = "TALDEVO.Timerjobs.JobDefenitions.DummyJob";

        #endregion

        #region SPJobDefenition Members

        /// <summary>
        /// The parameterless constructor gives a default title.
        /// </summary>
        public DummyJob()
            : base()
        {
            base.Title = DummyJob.JobDefinitionTitle;
        }

        public DummyJob(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            base.Title = jobName;
        }

        /// <summary>
        /// With SPJobLockType.Job, only one server runs the job at a time. This (name, web
        /// application) signature is the one TimerjobCreation calls through reflection.
        /// </summary>
        public DummyJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.Job)
        {
            base.Title = jobName;
        }

        public override void Execute(Guid targetInstanceId)
        {
            SPSecurity.CodeToRunElevated elevatedCode = null;

            try
            {
                //This is a piece of code that will run in elevated mode (system account)
                elevatedCode = delegate
                {
                    //Get the central admin site collection
                    using (SPSite elevatedSite = SPAdministrationWebApplication.Local.Sites["/"])
                    {
                        //Get the central admin web
                        using (SPWeb rootWeb = elevatedSite.RootWeb)
                        {
                            //Get hold of the propertybag
                            SPPropertyBag pBag = rootWeb.Properties;

                            //Loop through all the properties of this jobdefinition
                            Type currType = this.GetType();

                            // Each public field is filled from the key "<Title>-<field name>"; a
                            // field with no matching key keeps its current value, here an empty
                            // string.
                            foreach (FieldInfo currField in currType.GetFields())
                            {
                                //Build our key
                                string key = base.Title + "-" + currField.Name;

                                //If the key exists in the propertybag...
                                if (pBag.ContainsKey(key))
                                {
                                    //...than set the value...
                                    currField.SetValue(this, pBag[key]);
                                }
                            }
                        }
                    }

                    //Just some stuff to do...
                    Utility.WriteToSPLog("TIMERJOBTEST", dummyProperty);
                };

                //NOW really start the elevated code
                SPSecurity.RunWithElevatedPrivileges(elevatedCode);

                //Execute base timerjob stuff
                base.Execute(targetInstanceId);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failed run does not stop the timer
                // service.
                Utility.WriteToSPLog(ex.Source, ex.Message);
            }
        }

        #endregion
    }
}
