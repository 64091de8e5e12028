// The jobs that start from the console host, run through it as SharePoint would run the parts.
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test drives the console host in-process through SharePointHost.Program.Run. Parallelization
/// is off for the whole assembly, so the current directory and environment variable set here are
/// not changed by another test while one runs.
/// </summary>
public class HostTests
{
    /// <summary>
    /// Feature manifest paths, relative to Top, written after "activate:" or "deactivate:" to form
    /// host steps.
    /// </summary>
    private const string Audience = "001_AnonymousAudience/FEATURES/AnonymousAudience/Feature.xml";
    private const string Pages = "002_QuavavelSharePointApplicationPag/FEATURES/QuavavelApplicationPages/Feature.xml";
    private const string Master = "004_PlaceHolderMaster/FEATURES/PlaceHolderMaster/Feature.xml";
    private const string Alert = "006_TaskAlert/FEATURES/TaskAlert/Feature.xml";
    private const string Theme = "007_ThemeChanger/FEATURES/ThemeChanger/Feature.xml";

    /// <summary>
    /// Solution folder, found once when the class is first used; SiteFixture also runs the site
    /// script from it.
    /// </summary>
    public static readonly string Top = FindTop();

    /// <summary>
    /// Walks up from the test binary folder, one parent at a time, until it reaches a folder
    /// holding SharePointParts.slnx.
    /// </summary>
    private static string FindTop()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "SharePointParts.slnx")))
        {
            // The trailing slash is trimmed first because Path.GetDirectoryName("/a/b/") returns
            // "/a/b", so without the trim the first step would not move up.
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        }
        return dir;
    }

    /// <summary>Runs the host on the example farm; returns what each step printed.</summary>
    private static string[] HostOn(string farm, params string[] steps)
    {
        // The farm file and feature paths are relative, so the host runs with the solution folder
        // as its current directory.
        Environment.CurrentDirectory = Top;
        StringWriter output = new StringWriter();
        // Arguments are the farm file followed by the steps in order; a nonzero return fails the
        // test before any output is examined.
        Assert.Equal(0, SharePointHost.Program.Run(new[] { farm }.Concat(steps).ToArray(), output));
        // Splitting on the "== " marker gives one block per step, and RemoveEmptyEntries drops the
        // empty text before the first marker, so index 0 is the first step's block.
        return output.ToString().Split(new[] { "== " }, StringSplitOptions.RemoveEmptyEntries);
    }

    private static string[] Host(params string[] steps)
    {
        return HostOn("example/farm.xml", steps);
    }

    [Fact]
    public void AudienceFeatureAddsAndRemovesTheRuntimeFilter()
    {
        // Activation should add two modifications owned by the feature; deactivation should leave
        // none and an empty RuntimeFilter element.
        string[] steps = Host("activate:" + Audience, "deactivate:" + Audience);
        Assert.Contains("2 web.config modification(s)", steps[0]);
        Assert.Contains("applied: <RuntimeFilter Assembly=\"AnonymousAudience, Version=1.0.0.0, Culture=neutral, PublicKeyToken=8fbb4c5530367aa9\" Class=\"AnonymousAudience.AnonymousAudienceManager\" />", steps[0]);
        Assert.Contains("(owner AnonymousAudience)", steps[0]);
        Assert.Contains("0 web.config modification(s)", steps[1]);
        Assert.Contains("applied: <RuntimeFilter />", steps[1]);
    }

    [Fact]
    public void RuntimeFilterDecidesWhoSeesTheWebPart()
    {
        // A "show:" step gives the audiences, then an optional user and group, separated by
        // colons. With no audiences the part is shown to everyone; "Anonymous" shows it only when
        // no user is given; "Sales" shows it only to a user in that group.
        string[] steps = Host("activate:" + Audience, "show:", "show::alice:Sales", "show:Anonymous", "show:Anonymous:alice:Sales",
            "show:Sales", "show:Sales:alice:Sales", "show:Sales:bob:Managers");
        // Skip(1) drops the activation step, and each verdict is the last word of its step's
        // block.
        Assert.Equal(new[] { "shown", "shown", "shown", "hidden", "hidden", "shown", "hidden" },
            steps.Skip(1).Select(s => s.Trim().Split(' ').Last()));
    }

    [Fact]
    public void ToolPaneRoundTripsTheTargeting()
    {
        // Audiences separated by semicolons read back unchanged with the anonymous flag false; the
        // tick step is expected to report 'Anonymous' with the flag true.
        string[] steps = Host("activate:" + Audience, "show:Anonymous", "show:Sales;Managers:bob:Managers", "tick:");
        Assert.Contains("tool pane text 'Anonymous', Anonymous Users Only? True", steps[1]);
        Assert.Contains("tool pane text 'Sales;Managers', Anonymous Users Only? False, web part shown", steps[2]);
        Assert.Contains("tool pane text 'Anonymous', Anonymous Users Only? True", steps[3]);
    }

    [Fact]
    public void ApplicationPagesAppliedOnlyWhenAdministrationIsOnline()
    {
        Assert.Contains("local administration Online: application content applied True", Host("activate:" + Pages)[0]);
        string offline = Path.Combine(Path.GetTempPath(), "farm-offline.xml");
        // The offline farm replaces every quoted "Online" value in the example farm with "Offline"
        // and is written to a fixed temp path on each run.
        File.WriteAllText(offline, File.ReadAllText(Path.Combine(Top, "example/farm.xml")).Replace("\"Online\"", "\"Offline\""));
        Assert.Contains("local administration Offline: application content applied False", HostOn(offline, "activate:" + Pages)[0]);
    }

    [Fact]
    public void PlaceholderMasterSetAndResetWithEventLogEntries()
    {
        // A fresh folder per run, named with a Guid, keeps entries from earlier runs out of the
        // check below.
        string log = Path.Combine(Path.GetTempPath(), "eventlog-" + Guid.NewGuid());
        // Mono's EventLog reads MONO_EVENTLOG_TYPE; with "local:" plus a folder it writes entries
        // as files under that folder, which are read back below.
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + log);
        string[] steps = Host("activate:" + Master, "deactivate:" + Master);
        Assert.Contains("MasterUrl /_catalogs/masterpage/placeholder.master, CustomMasterUrl /_catalogs/masterpage/placeholder.master", steps[0]);
        Assert.Contains("MasterUrl /_catalogs/masterpage/default.master, CustomMasterUrl /_catalogs/masterpage/default.master", steps[1]);
        string entries = string.Concat(Directory.GetFiles(log, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
        Assert.Contains("PlaceHolder Master Feature installed", entries);
        Assert.Contains("Placeholder Master Feature uninstalling", entries);
    }

    [Fact]
    public void AssignedUsersGetAnAlertOrAMail()
    {
        // Assignees are written as id;#name pairs joined by ;#. The steps add an item with three
        // assignees, update item 3 to two assignees, then add an item whose first pair is id 9.
        string[] steps = Host("activate:" + Alert, "add-item:Tasks:Plan:1;#Alice;#2;#Bob;#3;#Carol", "update-item:Tasks:3:1;#Alice;#2;#Bob",
            "add-item:Tasks:Ghost:9;#Nobody;#2;#Bob");
        // The first assignee gets a list alert and the second gets a mail instead of an alert.
        Assert.Contains("Alice: 1 alert(s); List alert on Tasks (All, Immediate)", steps[1]);
        Assert.Contains("Bob: 0 alert(s)", steps[1]);
        Assert.Contains("To: bob@localhost | Subject: Task Assignment", steps[1]);
        Assert.Contains("Carol: 1 alert(s)", steps[1]); // her own permission, in no group: an alert and no mail
        Assert.DoesNotContain("carol@localhost", steps[1]);
        Assert.Contains("Alice: 1 alert(s);", steps[2]);
        Assert.Contains("To: bob@localhost", steps[3]);
        // The mail file with the latest write time is taken as the one sent by the last step.
        string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(Top, "example/mail")).OrderBy(File.GetLastWriteTimeUtc).Last());
        Assert.Contains("Site: http://localhost/", mail);
        Assert.Contains("List: Tasks", mail);
    }

    [Fact]
    public void ThemeAndAlternateCssAppliedThenReset()
    {
        string[] steps = Host("activate:" + Theme, "deactivate:" + Theme);
        Assert.Contains("theme 'Jet', AlternateCssUrl '/_layouts/ThemeChanger/ThemeChanger.css'", steps[0]);
        // Deactivation resets both the theme and the alternate CSS URL to empty strings.
        Assert.Contains("theme '', AlternateCssUrl ''", steps[1]);
    }
}
