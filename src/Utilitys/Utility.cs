using System;
using System.Reflection;
using System.Security.Policy;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Collections.Generic;

using Microsoft.Office.Server.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;



namespace TALDEVO.Timerjobs.Utilitys
{
    /// <summary>
    ///     This utility class offers some logging and other helper functionalities to make the timerjobs work
    /// </summary>
    public class Utility
    {
        #region Static Methods

        /// <summary>
        ///     Log to the SharePoint log file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        public static void WriteToSPLog(string sender, string message)
        {
            // Each entry is written as "<sender> --> <message>".
            PortalLog.LogString(sender + " --> " + message);
        }

        /// <summary>
        ///     Removes the timerjobs based on the job title
        /// </summary>
        /// <param name="jobTitle"></param>
        /// <param name="webApplication"></param>
        public static void RemoveTimerJob(string jobTitle, SPWebApplication webApplication)
        {
            // IDs are collected first and jobs deleted in a second loop, so the JobDefinitions
            // collection is not changed while it is being enumerated.
            List<Guid> removeList = new List<Guid>();

            // Every job whose Title matches is removed, so duplicate titles are all deleted
            // together.
            foreach (var job in webApplication.JobDefinitions)
            {
                if (job.Title == jobTitle)
                    removeList.Add(job.Id);
            }

            foreach (var jobId in removeList)
                webApplication.JobDefinitions[jobId].Delete();
        }

        /// <summary>
        ///     Get all SPJobdefinition sublclasses out of a specified namespace
        /// </summary>
        /// <param name="nameSpace"></param>
        /// <returns>list of SPJobDefinition subclasses</returns>
        public static List<string> GetAllSPJobDefenitionClasses(String nameSpace)
        {
            //Get Current Assembly 
            Assembly asm = Assembly.GetExecutingAssembly();

            //Declare the list to hold the classNames
            List<string> classNames = new List<string>();

            //Collect the SPJobDefinition subclasses in the namespace
            foreach (var aType in asm.GetTypes())
            {
                // Only direct subclasses of SPJobDefinition are matched; a class that derives from
                // another job class is not listed. Simple names are returned, which callers prefix
                // with the namespace again.
                if (aType.Namespace == nameSpace && aType.BaseType == typeof(SPJobDefinition))
                    classNames.Add(aType.Name);
            }

            return classNames;
        }

        /// <summary>
        ///     Check if the timerjob name already exists based on a jobtitle
        /// </summary>
        /// <param name="jobTitle"></param>
        /// <param name="webApplication"></param>
        /// <returns></returns>
        public static bool TimerjobNameExists(string jobTitle, SPWebApplication webApplication)
        {
            // Exact, case-sensitive Title match; an empty result means the name can be used.
            foreach (var job in webApplication.JobDefinitions)
            {
                if (job.Title == jobTitle)
                    return true;
            }
            return false;
        }

        /// <summary>
        ///     Set a propertybag key in the Property bag of the Spweb
        /// </summary>
        /// <param name="pBag"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static SPPropertyBag SetPropertybagKey(SPPropertyBag pBag, string key, string value)
        {
            // An existing key is overwritten and a new key is added, so calling this twice with
            // one key leaves a single entry.
            if (pBag.ContainsKey(key))
            {
                pBag[key] = value;
            }
            else
            {
                pBag.Add(key, value);
            }
            // Update saves the bag right away; callers get the same bag back to pass to the next
            // call.
            pBag.Update();
            return pBag;
        }

        #endregion
    }
}
