/*
 * End-to-end tests for the timer job admin pages. A shared Site fixture launches the web site
 * through start.sh on a free loopback port and waits until the creation page answers, and each
 * test then drives the pages over HTTP the way a browser would. Helpers fetch a page, copy its
 * hidden form fields into a post and set __EVENTTARGET to imitate a drop-down postback, so a
 * schedule or job is picked in one request before its inputs exist in the next. All tests share
 * one running site, so job names are made unique, and results are checked through the settings
 * page, the redirect to operations.aspx, the message paragraph or the farm log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
///     Starts the site with start.sh on a spare port on 127.0.0.1 and stops it, with all it started.
/// </summary>
public sealed class Site : IDisposable
{
    public readonly string Root;
    public readonly HttpClient Client;
    private readonly Process server;

    public Site()
    {
        // Walks up parent folders from the test output folder until one holds start.sh; that
        // folder is the project root the log path in RunNow is built from.
        Root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(Root, "start.sh")))
            Root = Path.GetDirectoryName(Root);

        // Binding to port 0 makes the OS pick a free port; the listener is stopped at once so the
        // site can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var start = new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = Root };
        start.Environment["PORT"] = port.ToString();
        server = Process.Start(start);
        // Redirects are not followed so tests can assert the 302 to operations.aspx themselves;
        // the trailing slash makes relative page names resolve under /_admin/.
        Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            BaseAddress = new Uri("http://127.0.0.1:" + port + "/_admin/")
        };
        // Polls once a second for up to 120 tries; connection failures surface from .Result as
        // AggregateException and are swallowed, and any status other than 200 just waits for the
        // next try.
        for (int tries = 0; tries < 120; tries++)
        {
            try
            {
                if (Client.GetAsync("TimerjobCreation.aspx").Result.StatusCode == HttpStatusCode.OK)
                    return;
            }
            catch (AggregateException) { }
            Thread.Sleep(1000);
        }
        // Stops the started process before throwing, so a failed start leaves nothing running.
        Dispose();
        throw new TimeoutException("The site did not start.");
    }

    public void Dispose()
    {
        // kill with no signal sends SIGTERM so start.sh can stop what it started; only if it has
        // not exited after ten seconds is the whole process tree killed.
        Process.Start("kill", server.Id.ToString()).WaitForExit();
        if (!server.WaitForExit(10000))
            server.Kill(true);
    }
}

/// <summary>
/// xUnit's class fixture gives every test here the same Site, so jobs created by one test stay
/// visible to the others.
/// </summary>
public class PagesTests : IClassFixture<Site>
{
    private readonly Site site;

    public PagesTests(Site site)
    {
        this.site = site;
    }

    private static string Unique(string name)
    {
        // Adds eight hex characters of a new GUID, e.g. Nightly3f2a9c1b, so names don't collide
        // between tests on the shared site.
        return name + Guid.NewGuid().ToString("N").Substring(0, 8);
    }

    /// <summary>Form fields written as "name=value&amp;name=value".</summary>
    private static Dictionary<string, string> Fields(string fields)
    {
        // Splits on & and then on =, so values must not contain either and a repeated name makes
        // ToDictionary throw; "txtJobName=&x=1" gives txtJobName an empty value, which is how an
        // empty name is posted.
        return fields.Split('&').Select(field => field.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]);
    }

    private string Get(string page)
    {
        return site.Client.GetStringAsync(page).Result;
    }

    /// <summary>Posts the form back as a browser does: its hidden fields and the given inputs.</summary>
    private HttpResponseMessage Post(string page, string html, string fields)
    {
        // Matches hidden inputs only with attributes in the order name, id, value; values are
        // HTML-decoded because the page encodes them, and the given fields then override or add to
        // them.
        var form = Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        foreach (var field in Fields(fields))
            form[field.Key] = field.Value;
        return site.Client.PostAsync(page, new FormUrlEncodedContent(form)).Result;
    }

    private string PostBack(string page, string html, string target, string fields)
    {
        // Setting __EVENTTARGET to a control's name makes WebForms treat the post as a postback
        // raised by that control.
        return Post(page, html, "__EVENTTARGET=" + target + "&" + fields).Content.ReadAsStringAsync().Result;
    }

    /// <summary>Picks the schedule, then fills in its inputs and clicks Create.</summary>
    private HttpResponseMessage Create(string name, string schedule, string inputs, string property = "hello")
    {
        string fields = "txtJobName=" + name + "&ddlTimerjobTypes=DummyJob&dummyProperty=" + property + "&ddlPickSchedule=" + schedule;
        // The first post picks the schedule so the page renders that schedule's inputs with fresh
        // hidden state; the second resends every field plus btnCreate and the schedule inputs,
        // built on that new page.
        string html = PostBack("TimerjobCreation.aspx", Get("TimerjobCreation.aspx"), "ddlPickSchedule", fields);
        return Post("TimerjobCreation.aspx", html, fields + "&btnCreate=Create&" + inputs);
    }

    private HttpResponseMessage CreateDaily(string name, string property = "hello")
    {
        return Create(name, "PlaceHolderScheduleDaily", "txtScheduleDailyHour=2&txtScheduleDailyMinute=30", property);
    }

    private string OpenSettings(string name)
    {
        // Selecting the job by postback loads its schedule and properties; ddlPickSchedule is
        // posted empty so no new schedule is picked.
        return PostBack("TimerjobSettings.aspx", Get("TimerjobSettings.aspx"), "ddlTimerjobs", "ddlTimerjobs=" + name + "&ddlPickSchedule=");
    }

    /// <summary>Clicks a button of the settings page for the selected job.</summary>
    private HttpResponseMessage ClickSettings(string name, string html, string fields)
    {
        // The job name is posted with every click so the button applies to that job.
        return Post("TimerjobSettings.aspx", html, "ddlTimerjobs=" + name + "&" + fields);
    }

    private static string Message(string html)
    {
        // Status messages sit in the first paragraph after an h1; gives an empty string when there
        // is none.
        return Regex.Match(html, "<h1>.*?</h1>\\s*<p>(.*?)</p>", RegexOptions.Singleline).Groups[1].Value;
    }

    private static void AssertRedirectsToOperations(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/_admin/operations.aspx", response.Headers.Location.OriginalString);
    }

    private bool Listed(string name)
    {
        // Fetches the settings page again and looks for the job's option without a selected
        // attribute.
        return Get("TimerjobSettings.aspx").Contains(" value=\"" + name + "\">" + name + "</option>");
    }

    [Fact]
    public void CreationPageListsJobTypesTheirPropertiesAndOnlyTheChosenScheduleInputs()
    {
        string html = Get("TimerjobCreation.aspx");
        Assert.Contains(">DummyJob</option>", html);
        Assert.Contains("name=\"dummyProperty\"", html);
        Assert.Contains("name=\"txtScheduleMinutelyInterval\"", html);
        Assert.DoesNotContain("name=\"txtScheduleDailyHour\"", html);

        // A plain GET shows the minutely inputs, and the daily ones appear only after a postback
        // that picks the daily schedule.
        html = PostBack("TimerjobCreation.aspx", html, "ddlPickSchedule", "ddlTimerjobTypes=DummyJob&ddlPickSchedule=PlaceHolderScheduleDaily");
        Assert.Contains("name=\"txtScheduleDailyHour\"", html);
        Assert.Contains("name=\"txtScheduleDailyMinute\"", html);
        Assert.DoesNotContain("name=\"txtScheduleMinutelyInterval\"", html);
        Assert.DoesNotContain("name=\"txtScheduleHourlyInterval\"", html);
    }

    [Theory]
    [InlineData("PlaceHolderScheduleMinutely", "txtScheduleMinutelyInterval=5", "every 5 minutes")]
    [InlineData("PlaceHolderScheduleHourly", "txtScheduleHourlyInterval=15", "hourly at minute 15")]
    [InlineData("PlaceHolderScheduleDaily", "txtScheduleDailyHour=2&txtScheduleDailyMinute=30", "daily at 02:30:00")]
    public void CreateRegistersTheJobWithItsScheduleAndStoresItsProperties(string schedule, string inputs, string expected)
    {
        string name = Unique("Nightly");

        AssertRedirectsToOperations(Create(name, schedule, inputs));

        string html = OpenSettings(name);
        Assert.Contains("<span id=\"lblSchedule\">" + expected + "</span>", html);
        // Keys come back lower-case and each property input is named after the job in lower case,
        // e.g. nightly3f2a9c1b-dummyproperty.
        Assert.Contains("<span>dummyproperty</span>", html);
        Assert.Contains("value=\"hello\" name=\"" + name.ToLower() + "-dummyproperty\"", html);
    }

    [Fact]
    public void CreateRefusesAnEmptyOrExistingName()
    {
        string name = Unique("Twice");
        CreateDaily(name);

        // The empty name is posted as txtJobName with nothing after the equals sign; the second
        // pass reuses the existing name, and the count below proves no duplicate option was added.
        foreach (string refused in new[] { "", name })
        {
            var response = CreateDaily(refused);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("The entered jobname is empty or already exists.", Message(response.Content.ReadAsStringAsync().Result));
        }
        Assert.Single(Regex.Matches(Get("TimerjobSettings.aspx"), "value=\"" + name + "\""));
    }

    [Theory]
    [InlineData("PlaceHolderScheduleMinutely", "txtScheduleMinutelyInterval=x", "The interval for minutes in your timerjob schedule must be numeric")]
    [InlineData("PlaceHolderScheduleHourly", "txtScheduleHourlyInterval=x", "The beginminute in your timerjob schedule must be numeric")]
    [InlineData("PlaceHolderScheduleDaily", "txtScheduleDailyHour=x&txtScheduleDailyMinute=30", "The startHour in your timerjob schedule must be numeric")]
    [InlineData("PlaceHolderScheduleDaily", "txtScheduleDailyHour=2&txtScheduleDailyMinute=x", "The startMinute in your timerjob schedule must be numeric")]
    public void CreateRefusesANonNumericScheduleInput(string schedule, string inputs, string expected)
    {
        string name = Unique("Bad");

        // A refused input gives a message instead of the redirect, and the name must stay off the
        // list.
        var response = Create(name, schedule, inputs);

        Assert.Equal(expected, Message(response.Content.ReadAsStringAsync().Result));
        Assert.False(Listed(name));
    }

    /// <summary>Deletes every job the settings page lists, so it passes only when every job is listed.</summary>
    [Fact]
    public void SettingsPageListsEveryJobAndSaysSoWhenThereIsNone()
    {
        CreateDaily(Unique("First"));
        CreateDaily(Unique("Second"));
        string html = Get("TimerjobSettings.aspx");
        // The optional selected attribute covers a job the page shows as chosen; every click
        // reuses this same html, so its hidden state is from before any deletion.
        foreach (Match job in Regex.Matches(html, "<option (?:selected=\"selected\" )?value=\"([^\"]+)\">"))
            ClickSettings(job.Groups[1].Value, html, "btnDelete=Delete");

        // Passes only when no job from any test remains, since all tests share the site.
        Assert.Equal("No custom timerjobs were found.", Message(Get("TimerjobSettings.aspx")));
    }

    [Fact]
    public void SaveStoresANewScheduleAndPropertyAndKeepsTheScheduleWhenNoneIsPicked()
    {
        string name = Unique("Saved"), key = name.ToLower() + "-dummyproperty";
        CreateDaily(name);

        // Picking a new schedule first makes the minutely inputs appear; the property is posted
        // unchanged with that postback.
        string html = PostBack("TimerjobSettings.aspx", OpenSettings(name), "ddlPickSchedule",
            "ddlTimerjobs=" + name + "&ddlPickSchedule=PlaceHolderScheduleMinutely&" + key + "=hello");
        AssertRedirectsToOperations(ClickSettings(name, html,
            "btnSave=Save&ddlPickSchedule=PlaceHolderScheduleMinutely&txtScheduleMinutelyInterval=10&" + key + "=edited"));
        html = OpenSettings(name);
        Assert.Contains("<span id=\"lblSchedule\">every 10 minutes</span>", html);
        Assert.Contains("value=\"edited\" name=\"" + key + "\"", html);

        // An empty ddlPickSchedule means no schedule is picked, so the ten-minute schedule is
        // expected to stay while the property changes.
        AssertRedirectsToOperations(ClickSettings(name, html, "btnSave=Save&ddlPickSchedule=&" + key + "=again"));
        html = OpenSettings(name);
        Assert.Contains("<span id=\"lblSchedule\">every 10 minutes</span>", html);
        Assert.Contains("value=\"again\" name=\"" + key + "\"", html);
    }

    [Fact]
    public void RunNowExecutesTheJobWithItsStoredProperty()
    {
        // A unique property value tells this run's log line apart from earlier ones, as the log
        // file is only appended to.
        string name = Unique("Run"), value = Unique("value");
        CreateDaily(name, value);

        AssertRedirectsToOperations(ClickSettings(name, OpenSettings(name),
            "btnRunNow=Run now&ddlPickSchedule=&" + name.ToLower() + "-dummyproperty=" + value));

        // The job writes "TIMERJOBTEST --> " followed by its stored property to the farm log, read
        // here from site/LOGS/ULS.log under the root.
        Assert.Contains("TIMERJOBTEST --> " + value, File.ReadAllText(Path.Combine(site.Root, "site", "LOGS", "ULS.log")));
    }

    [Fact]
    public void DeleteRemovesTheJob()
    {
        string name = Unique("Deleted");
        CreateDaily(name);

        AssertRedirectsToOperations(ClickSettings(name, OpenSettings(name), "btnDelete=Delete&ddlPickSchedule="));

        // The deleted job must be gone from a freshly fetched settings page.
        Assert.False(Listed(name));
    }
}
