/*
 * Lets an administrator create a timer job of a chosen SPJobDefinition subclass from this
 * assembly. Every request fills the type list (first request only), shows the schedule panel
 * picked in ddlPickSchedule, and adds a label and text box for each public field of the selected
 * type. On Create, the name is checked, a schedule is parsed, and the type is built by reflection
 * and saved. The text box values then go to the web property bag under "jobName-fieldName" keys,
 * the same key form DummyJob.Execute reads back into its fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.ApplicationPages;
using Microsoft.SharePoint.ApplicationPages.Administration;

using TALDEVO.Timerjobs.JobDefenitions;
using TALDEVO.Timerjobs.Utilitys;

namespace TALDEVO.Timerjobs.PagesCode
{
    /// <summary>
    ///     This page is used for registration of a timerjob
    /// </summary>
    public class TimerjobCreation : GlobalAdminPageBase
    {
        protected TextBox txtUrlRSSFeed;
        protected TextBox txtJobName;
        protected DropDownList ddlTimerjobTypes;
        protected Button btnCreate;
        protected DropDownList ddlPickSchedule;
        protected TextBox txtScheduleMinutelyInterval;
        protected TextBox txtScheduleHourlyInterval;
        protected TextBox txtScheduleDailyHour;
        protected TextBox txtScheduleDailyMinute;
        protected PlaceHolder PlaceHolderProperties;
        protected PlaceHolder PlaceHolderScheduleHourly;
        protected PlaceHolder PlaceHolderScheduleMinutely;
        protected PlaceHolder PlaceHolderScheduleDaily;
        protected PlaceHolder PlaceHolderSchedules;
        protected Literal ErrorMessageLiteral;

        /// <summary>
        /// An instance is built only to read its namespace; type names in the dropdown are short
        /// names that get this prefix before Type.GetType resolves them.
        /// </summary>
        string namespaceTimerjobDefs = (new DummyJob()).GetType().Namespace;



        #region Events

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                // Wired on every request, before ASP.NET raises postback events after Load, so the
                // click reaches btnCreate_Click.
                this.btnCreate.Click += new EventHandler(btnCreate_Click);
                // Returning false from the confirm cancels the submit, so no server click happens.
                this.btnCreate.Attributes.Add("OnClick", "if (! confirm('Are you sure you want to create this timerjob now?')) return false;");

                // Must run before DisplayTimerJobProperties, which reads SelectedItem; with no job
                // types listed SelectedItem is null and the exception text ends up in
                // ErrorMessageLiteral.
                this.LoadTimerjobTypes();
                // Hide all, then show only the placeholder whose ID equals the selected value.
                this.HideAllScheduleInput();
                this.DisplaySelectedScheduleInput();
                // Runs on postbacks too: the text boxes are rebuilt during Load, before the click
                // handler reads their posted text.
                this.DisplayTimerJobProperties();

                base.OnLoad(e);
            }
            catch (Exception ex)
            {
                this.ErrorMessageLiteral.Text = ex.Message;
            }
        }
        #endregion

        #region Private Methods


        /// <summary>
        ///     Display the timerjob properties in the corresponding textboxes
        /// </summary>
        private void DisplayTimerJobProperties()
        {
            string className = this.namespaceTimerjobDefs + "." + this.ddlTimerjobTypes.SelectedItem.Text;
            Type type = Type.GetType(className);
            // GetFields returns public fields only; for DummyJob this yields one row labelled
            // "dummyProperty", since its title constant is private.
            FieldInfo[] fields = type.GetFields();

            for (int i=0;i<fields.Length;i++)
            {
                FieldInfo field = fields[i];
                Label aLabel = new Label();
                aLabel.Text = field.Name;
                TextBox aTextbox = new TextBox();
                // The ID is the field name, later used as the key suffix in SetPropertiesTimerjob.
                aTextbox.ID = field.Name;

                // Each field gets its own one-row table.
                this.PlaceHolderProperties.Controls.Add(new LiteralControl("<table width=\"100%\" class=\"ms-authoringcontrols\">"));
                this.PlaceHolderProperties.Controls.Add(new LiteralControl("<tr>"));

                this.PlaceHolderProperties.Controls.Add(new LiteralControl("<td>"));
                this.PlaceHolderProperties.Controls.Add(aLabel);
                this.PlaceHolderProperties.Controls.Add(new LiteralControl("</td>"));

                this.PlaceHolderProperties.Controls.Add(new LiteralControl("<td>"));
                this.PlaceHolderProperties.Controls.Add(aTextbox);
                this.PlaceHolderProperties.Controls.Add(new LiteralControl("</td>"));

                this.PlaceHolderProperties.Controls.Add(new LiteralControl("</tr>"));
                this.PlaceHolderProperties.Controls.Add(new LiteralControl("</table>"));
            }
        }

        /// <summary>
        ///     Load all timerjob types out of a namespace
        /// </summary>
        private void LoadTimerjobTypes()
        {
            // On postback the items and selection come back from view state.
            if (!this.Page.IsPostBack)
            {
                // Only direct subclasses of SPJobDefinition in the executing assembly are
                // returned.
                List<string> timerJobs = Utility.GetAllSPJobDefenitionClasses(namespaceTimerjobDefs);

                foreach (string timerJob in timerJobs)
                {
                    ListItem newItem = new ListItem(timerJob);
                    this.ddlTimerjobTypes.Items.Add(newItem);
                }
            }
        }

        /// <summary>
        ///     Executed when the [create] button has been pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            try
            {
                //Get our webapplication
                SPWebApplication webApp = SPContext.Current.Web.Site.WebApplication;
                string aJobname = this.txtJobName.Text;

                // TimerjobNameExists compares titles exactly; an empty or existing name creates
                // nothing.
                if (!string.IsNullOrEmpty(aJobname) && (!Utility.TimerjobNameExists(aJobname, webApp)))
                {
                    // The schedule is parsed first, so non-numeric input throws before any job is
                    // registered.
                    SPSchedule schedule = this.GetSchedule();
                    this.RegisterTimerjob(webApp, aJobname, schedule);
                    // Keys use the job name, which equals the Title because the (name, webApp)
                    // constructor sets Title to it.
                    this.SetPropertiesTimerjob(aJobname);
                    this.RedirectToOperations();
                }
                else
                {
                    this.ErrorMessageLiteral.Text = "The entered jobname is empty or already exists.";
                }
            }
            catch (Exception ex)
            {
                this.ErrorMessageLiteral.Text = ex.Message;
            }
        }

        /// <summary>
        ///     Register the new timerjob
        /// </summary>
        /// <param name="webApp"></param>
        /// <param name="jobName"></param>
        /// <param name="schedule"></param>
        private void RegisterTimerjob(SPWebApplication webApp, string jobName, SPSchedule schedule)
        {
            string className = this.namespaceTimerjobDefs + "." + this.ddlTimerjobTypes.SelectedItem.Text;
            // The chosen type needs a public (string, SPWebApplication) constructor; otherwise
            // Activator throws and the message is shown.
            SPJobDefinition jobDef = (SPJobDefinition)Activator.CreateInstance(Type.GetType(className), new object[] { jobName, webApp });
            // Null when no schedule panel was chosen.
            jobDef.Schedule = schedule;
            // Update persists the new definition to the farm configuration.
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
        ///     Display the selected schedule input
        /// </summary>
        private void DisplaySelectedScheduleInput()
        {
            // An empty value leaves all schedule panels hidden.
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
        ///     Gets the schedulefor our timerjob
        /// </summary>
        /// <returns></returns>
        private SPSchedule GetSchedule()
        {
            // These case strings must equal both the dropdown values and the placeholder IDs.
            switch (this.ddlPickSchedule.SelectedValue)
            {
                case "PlaceHolderScheduleMinutely":
                    SPMinuteSchedule minuteSchedule = new SPMinuteSchedule();
                    // Runs start at second 0; an interval of "15" gives a run every 15 minutes.
                    minuteSchedule.BeginSecond = 0;
                    minuteSchedule.EndSecond = 0;

                    int minutes;
                    // Empty or non-numeric text throws; the message reaches ErrorMessageLiteral
                    // via btnCreate_Click. Any integer passes this check.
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

                    // Equal begin and end give one fixed minute each hour; "30" runs at half past
                    // every hour.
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

                    // Begin equals end, so hour "2" and minute "15" run once daily at 02:15:00.
                    dailySchedule.EndHour = beginHour;
                    dailySchedule.EndMinute = beginMinute;
                    dailySchedule.EndSecond = 0;

                    return dailySchedule;
            }

            // Reached for any other selection; the job is then saved without a schedule from this
            // page.
            return null;
        }

        /// <summary>
        ///     Set the timerjobproperties for the specified timerjob
        /// </summary>
        /// <param name="jobDefName"></param>
        private void SetPropertiesTimerjob(string jobDefName)
        {
            // DummyJob.Execute reads from the Central Administration root web's bag, so it sees
            // these values when this page runs in that web.
            SPPropertyBag pBag = SPContext.Current.Web.Properties;

            //loop throug all the textboxes to set the properties for the new timerjob
            foreach (Control ctrl in this.PlaceHolderProperties.Controls)
            {
                // The exact type test skips the Labels and LiteralControls that share the
                // placeholder.
                if (ctrl.GetType() == typeof(TextBox))
                {
                    // SetPropertybagKey overwrites an existing key and calls Update per key; job
                    // "Nightly" with field dummyProperty gives key "Nightly-dummyProperty".
                    pBag = Utility.SetPropertybagKey(pBag, jobDefName + "-" + ctrl.ID, ((TextBox)ctrl).Text);
                }
            }
        }
        #endregion
    }
}
