using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.ApplicationPages;

using TALDEVO.Timerjobs.Utilitys;

namespace TALDEVO.Timerjobs.PagesCode
{
    /// <summary>
    ///     This page is used to update, delete or run now a timerjob. 
    ///     Properties can be added or changed, schedule can be changed on runtime.
    /// </summary>
    public class TimerjobSettings : GlobalAdminPageBase
    {
        protected PlaceHolder PlaceHolderProperties;
        protected PlaceHolder PlaceHolderScheduleHourly;
        protected PlaceHolder PlaceHolderScheduleMinutely;
        protected PlaceHolder PlaceHolderScheduleDaily;
        protected PlaceHolder PlaceHolderSchedules;
        protected DropDownList ddlTimerjobs;
        protected DropDownList ddlPickSchedule;
        protected Button btnSave;
        protected Button btnRunNow;
        protected Button btnDelete;
        protected Label lblSchedule;
        protected TextBox txtScheduleMinutelyInterval;
        protected TextBox txtScheduleHourlyInterval;
        protected TextBox txtScheduleDailyHour;
        protected TextBox txtScheduleDailyMinute;
        protected Literal ErrorMessageLiteral;

        #region Events

        /// <summary>
        ///     OnLoad event 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                // The button handlers are attached on every request because event wiring is not
                // kept between postbacks.
                SPWebApplication webApp = SPContext.Current.Web.Site.WebApplication;
                this.btnSave.Click += new EventHandler(btnSave_Click);
                this.btnRunNow.Click += new EventHandler(btnRunNow_Click);
                this.btnDelete.Click += new EventHandler(btnDelete_Click);
                this.btnDelete.Attributes.Add("OnClick", "if (! confirm('Are you sure you want to delete the selected timerjob?')) return false;");
                this.btnSave.Attributes.Add("OnClick", "if (! confirm('Are you sure you want to save these changes?')) return false;");
                this.btnRunNow.Attributes.Add("OnClick", "if (! confirm('Are you sure you want to run the selected timerjob now?')) return false;");

                // The job list is filled before GetSelectedTimerJobDefenition, which looks up the
                // job by the drop-down text.
                this.LoadTimerjobs(webApp);
                this.HideAllScheduleInput();
                
                SPJobDefinition jd = this.GetSelectedTimerJobDefenition();

                if (jd != null)
                {
                    this.DisplaySchedule(jd);
                    this.DisplaySelectedScheduleInput();
                    // The property textboxes are rebuilt on every load, so posted values are
                    // restored into them before btnSave_Click reads them.
                    this.DisplayProperties(this.ddlTimerjobs.Text);
                }

                // base.OnLoad runs only when the steps above succeed; after an exception the error
                // text is shown instead.
                base.OnLoad(e);
            }
            catch (Exception ex)
            {
                this.ErrorMessageLiteral.Text = ex.Message;
            }
        }

        /// <summary>
        ///     Executed on [delete] button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnDelete_Click(object sender, EventArgs e)
        {
            //Get our webapplication
            SPWebApplication webApp = SPContext.Current.Web.Site.WebApplication;

            //If a timerjob is selected, we know the choosen jobName.
            if (string.IsNullOrEmpty(this.ddlTimerjobs.Text))
            {
                // Shown when the drop-down holds no job.
                this.ErrorMessageLiteral.Text = "No timerjob was selected.";
            }
            else
            {
                //Remove jobDefinition
                Utility.RemoveTimerJob(this.ddlTimerjobs.Text, webApp);

                //Remove all the propertybags for this timerjob
                List<string> removeList = new List<string>();
                SPPropertyBag pBag = SPContext.Current.Web.Properties;
                // The prefix is the lower-cased job title followed by "-"; keys are collected
                // first and removed in a second loop so the key collection is not changed while it
                // is being read.
                foreach (string key in pBag.Keys.Cast<string>().Where(k => k.StartsWith(this.ddlTimerjobs.Text.ToLower() + "-")))
                {
                    removeList.Add(key);
                }
                foreach (string key in removeList)
                {
                    pBag.Remove(key);
                }

                // One Update saves all removals at once.
                pBag.Update();
                this.RedirectToOperations();
            }
        }

        /// <summary>
        ///     Executed on [run now] button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnRunNow_Click(object sender, EventArgs e)
        {
            //Execute the currently selected timerjob immediatly
            SPJobDefinition jd = this.GetSelectedTimerJobDefenition();
            if (jd == null)
            {
                this.ErrorMessageLiteral.Text = "No timerjob was selected.";
                return;
            }
            // Execute is called on this request inside the page, not handed to the timer service;
            // a job that locks per job, as DummyJob does, has no target instance.
            jd.Execute(Guid.Empty);

            this.RedirectToOperations();
        }

        /// <summary>
        ///     Executed when the [update] button has been pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // The job is looked up again by the drop-down text on this request.
            SPJobDefinition jd = this.GetSelectedTimerJobDefenition();

            if (jd != null)
            {
                this.SaveSchedule(jd);
                // The property keys start with the job's Title, as in display and delete.
                this.SaveProperties(jd.Title);
                this.RedirectToOperations();
            }
            else
            {
                this.ErrorMessageLiteral.Text = "No timerjob was selected.";
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        ///     Save all the current user input from the properties in the spweb propertybag
        /// </summary>
        private void SaveProperties(string jobDefName)
        {
            SPPropertyBag pBag = SPContext.Current.Web.Properties;

            //Based on the current jobdefinitionname, key-value pairs are added to the spweb propertybag and updated
            foreach (Control ctrl in this.PlaceHolderProperties.Controls)
            {
                if (ctrl.GetType() == typeof(TextBox))
                {
                    // Only textboxes whose ID starts with the lower-cased job name and "-" are
                    // saved; the ID itself is the property bag key.
                    if (ctrl.ID.StartsWith(jobDefName.ToLower() + "-"))
                    {
                        pBag = Utility.SetPropertybagKey(pBag, ctrl.ID, ((TextBox)ctrl).Text);
                    }
                }
            }
        }

        /// <summary>
        ///     Save the schedule for a specified timerjob
        /// </summary>
        /// <param name="jobDef"></param>
        private void SaveSchedule(SPJobDefinition jobDef)
        {
            // A null schedule means no schedule type was chosen; the existing schedule is then
            // kept, but Update still runs.
            SPSchedule schedule = this.SetSchedule();

            if (schedule != null)
            {
                jobDef.Schedule = schedule;
            }
            jobDef.Update();
        }

        /// <summary>
        ///     Redirect to the operations page
        /// </summary>
        private void RedirectToOperations()
        {
            base.RedirectToOperationsPage();
        }

        /// <summary>
        ///     Gets the currectly selected SPJobDefinition out of our list
        /// </summary>
        /// <returns></returns>
        private SPJobDefinition GetSelectedTimerJobDefenition()
        {
            // The first job whose Title equals the drop-down text is used; when no job matches,
            // null is returned.
            var selectedJob = from jd in SPContext.Current.Web.Site.WebApplication.JobDefinitions
                              where jd.Title == this.ddlTimerjobs.Text
                              select jd;

            if ((selectedJob != null) && (selectedJob.Count() > 0))
                return selectedJob.First();
            else
                return null;
        }

        /// <summary>
        ///     Generate a list of all timerjobs for the current webapplication
        /// </summary>
        /// <param name="webApp"></param>
        private void LoadTimerjobs(SPWebApplication webApp)
        {
           // The list is filled only on the first request; later requests keep the items and the
           // selection from view state.
           if (!this.Page.IsPostBack)
            {
                this.ddlTimerjobs.Items.Clear();

                foreach (SPJobDefinition jdf in webApp.JobDefinitions)
                {
                    // All job definitions of the web application are listed by Title, not only the
                    // ones created on these pages.
                    this.ddlTimerjobs.Items.Add(jdf.Title);
                }
            }
            
            if (this.ddlTimerjobs.Items.Count < 1)
            {
                this.ErrorMessageLiteral.Text = "No custom timerjobs were found.";
            }
        }

        /// <summary>
        ///     Display the timerjob properties in the corresponding textboxes
        /// </summary>
        /// <param name="timerjobName"></param>
        private void DisplayProperties(string timerjobName)
        {
            // Old controls are cleared so the properties of the selected job are not added a
            // second time on postback.
            this.PlaceHolderProperties.Controls.Clear();
            Label aLabel;
            TextBox aTextbox;
            
            //Load all the properties out of the spweb propertybag
            SPPropertyBag pBag = SPContext.Current.Web.Properties;
            // Only keys starting with the lower-cased job name and "-" are shown; with job
            // "Nightly" and key "nightly-dummyproperty" the label reads "dummyproperty".
            var query = (from key in pBag.Keys.Cast<string>()
                         where key.StartsWith(timerjobName.ToLower() + "-")
                         select key);

            //Display them
            foreach (string key in query)
            {
                aLabel = new Label();
                aLabel.Text = key.Replace(timerjobName.ToLower() + "-", "");
                aTextbox = new TextBox();
                // The full key is the textbox ID, so SaveProperties can write the value back under
                // the same key.
                aTextbox.ID = key;
                aTextbox.Text = pBag[key];

                PlaceHolderProperties.Controls.Add(new LiteralControl("<table width=\"100%\" class=\"ms-authoringcontrols\">"));
                PlaceHolderProperties.Controls.Add(new LiteralControl("<tr>"));

                PlaceHolderProperties.Controls.Add(new LiteralControl("<td>"));
                PlaceHolderProperties.Controls.Add(aLabel);
                PlaceHolderProperties.Controls.Add(new LiteralControl("</td>"));

                PlaceHolderProperties.Controls.Add(new LiteralControl("<td>"));
                PlaceHolderProperties.Controls.Add(aTextbox);
                PlaceHolderProperties.Controls.Add(new LiteralControl("</td>"));

                PlaceHolderProperties.Controls.Add(new LiteralControl("</tr>"));
                PlaceHolderProperties.Controls.Add(new LiteralControl("</table>"));
            }
        }

        /// <summary>
        ///     Display the schedule of a SPjobDefinition
        /// </summary>
        /// <param name="jd"></param>
        private void DisplaySchedule(SPJobDefinition jd)
        {
            // Schedule is assumed to be set; a job with no schedule throws here and the error is
            // shown by OnLoad.
            this.lblSchedule.Text = jd.Schedule.ToString();
        }

        /// <summary>
        ///     Display the selected schedule input
        /// </summary>
        private void DisplaySelectedScheduleInput()
        {
            // The selected value must be the ID of a placeholder inside PlaceHolderSchedules; any
            // other non-empty value makes FindControl return null and this line throw.
            if (!string.IsNullOrEmpty(this.ddlPickSchedule.SelectedValue))
                this.PlaceHolderSchedules.FindControl(this.ddlPickSchedule.SelectedValue).Visible = true;
        }

        /// <summary>
        ///     Hide all the placeholders for the schedules
        /// </summary>
        private void HideAllScheduleInput()
        {
            this.PlaceHolderScheduleHourly.Visible = false;
            this.PlaceHolderScheduleDaily.Visible = false;
            this.PlaceHolderScheduleMinutely.Visible = false;
        }

        /// <summary>
        ///     Sets the schedule of the current timerjob
        /// </summary>
        /// <returns></returns>
        private SPSchedule SetSchedule()
        {
            // The selected value is a placeholder ID; any other value returns null, and
            // SaveSchedule then keeps the current schedule.
            switch (this.ddlPickSchedule.SelectedValue)
            {
                case "PlaceHolderScheduleMinutely":
                    SPMinuteSchedule minuteSchedule = new SPMinuteSchedule();
                    minuteSchedule.BeginSecond = 0;
                    minuteSchedule.EndSecond = 0;

                    int minutes;
                    if (int.TryParse(this.txtScheduleMinutelyInterval.Text, out minutes))
                        minutes = int.Parse(this.txtScheduleMinutelyInterval.Text);
                    else
                        throw (new Exception("The interval for minutes in your timerjob schedule must be numeric"));

                    minuteSchedule.Interval = minutes;

                    return minuteSchedule;

                case "PlaceHolderScheduleHourly":
                    SPHourlySchedule hourlySchedule = new SPHourlySchedule();
                    int hourlyMinutes;
                    if (int.TryParse(this.txtScheduleHourlyInterval.Text, out hourlyMinutes))
                        hourlyMinutes = int.Parse(this.txtScheduleHourlyInterval.Text);
                    else
                        throw (new Exception("The beginminute in your timerjob schedule must be numeric"));

                    // Begin and end minute are the same, so the job starts at a fixed minute each
                    // hour; 15 means 15 minutes past each hour.
                    hourlySchedule.BeginMinute = hourlyMinutes;
                    hourlySchedule.EndMinute = hourlyMinutes;

                    return hourlySchedule;

                case "PlaceHolderScheduleDaily":
                    SPDailySchedule dailySchedule = new SPDailySchedule();
                   
                    int beginHour;
                    if (int.TryParse(this.txtScheduleDailyHour.Text, out beginHour))
                        beginHour = int.Parse(this.txtScheduleDailyHour.Text);
                    else
                        throw (new Exception("The startHour in your timerjob schedule must be numeric"));

                    int beginMinute;
                    if (int.TryParse(this.txtScheduleDailyMinute.Text, out beginMinute))
                        beginMinute = int.Parse(this.txtScheduleDailyMinute.Text);
                    else
                        throw (new Exception("The startMinute in your timerjob schedule must be numeric"));

                    dailySchedule.BeginHour = beginHour;
                    dailySchedule.BeginMinute = beginMinute;
                    dailySchedule.BeginSecond = 0;

                    // The end time equals the begin time; hour 2 and minute 30 give a daily run at
                    // 02:30:00.
                    dailySchedule.EndHour = beginHour;
                    dailySchedule.EndMinute = beginMinute;
                    dailySchedule.EndSecond = 0;

                    return dailySchedule;
            }

            return null;
        }
        #endregion
    }
}
