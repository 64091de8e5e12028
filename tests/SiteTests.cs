// The jobs of the served site, through its pages over HTTP as a browser uses them (GET, then post the form back).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

/// <summary>Starts the site with example/site/site.sh on its own ports, and stops it after the tests.</summary>
public sealed class SiteFixture : IDisposable
{
    /// <summary>
    /// A nonzero exit from the start script fails fixture creation, so no test in the class runs.
    /// </summary>
    public SiteFixture()
    {
        Assert.Equal(0, Script("start"));
    }

    public void Dispose()
    {
        // The stop script's exit code is not checked.
        Script("stop");
    }

    private static int Script(string verb)
    {
        // UseShellExecute must be false for EnvironmentVariables to reach the script. SITE_PORT
        // matches the base address used by Send.
        ProcessStartInfo start = new ProcessStartInfo("bash", "example/site/site.sh " + verb) { WorkingDirectory = HostTests.Top, UseShellExecute = false };
        start.EnvironmentVariables["SITE_PORT"] = "8181";
        start.EnvironmentVariables["FASTCGI_PORT"] = "9181";
        start.EnvironmentVariables["SITE_ROOT"] = Path.Combine(Path.GetTempPath(), "sharepoint-site-tests");
        using (Process process = Process.Start(start))
        {
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}

/// <summary>
/// xUnit creates one SiteFixture for all tests in this class, so they share a single server and its
/// state. For that reason each test adds modifications under its own key: Listed, Mode, Checked or
/// Gone.
/// </summary>
public class SiteTests : IClassFixture<SiteFixture>
{
    /// <summary>
    /// App1 is the web application the add page targets. App2 is a second one whose list must not
    /// show App1's modifications.
    /// </summary>
    private const string App1 = "6d3b4f4e-2c1a-4e0b-9d7e-1a2b3c4d5e61";
    private const string App2 = "c4ca4238-a0b9-4382-8dcc-509a6f75849b";
    private const string Mods = "/_admin/ManageConfigMods/ManageConfigMods.aspx";
    private const string Add = "/_admin/ManageConfigMods/AddConfigMod.aspx?WebApp=" + App1;
    private const string CreateSite = "/_admin/QuavavelCreateSitePage.aspx";

    /// <summary>
    /// Holds a response's final URL, after any redirects, and its body.
    /// </summary>
    private class Page
    {
        public Uri Url;
        public string Html;

        public string Find(string pattern)
        {
            // Returns the first capture group of the first match, HTML-decoded. With no match,
            // Groups[1].Value is empty, so a missing element gives "" rather than an exception.
            // Singleline lets "." cross line breaks.
            return HttpUtility.HtmlDecode(Regex.Match(Html, pattern, RegexOptions.Singleline).Groups[1].Value);
        }

        /// <summary>
        /// The pages write their validation and error text into the lblMessage span.
        /// </summary>
        public string Message { get { return Find("id=\"lblMessage\"[^>]*>(.*?)</span>"); } }
    }

    private static Page Send(string url, string form = null, string referer = null)
    {
        // A relative url is resolved against the site's base address. HttpWebRequest follows
        // redirects by default, and a non-success status throws WebException.
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri("http://127.0.0.1:8181/"), url));
        request.Referer = referer;
        // Passing form data turns the GET into a URL-encoded POST; a null referer sends no Referer
        // header.
        if (form != null)
        {
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
            {
                writer.Write(form);
            }
        }
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            return new Page { Url = response.ResponseUri, Html = reader.ReadToEnd() };
        }
    }

    /// <summary>Posts the page's form back with its hidden fields and the given name/value pairs.</summary>
    private static Page Post(Page page, params string[] fields)
    {
        // Only hidden inputs whose attributes come in the order type, name, id, value are picked
        // up. ToDictionary throws if two of them share a name.
        Dictionary<string, string> form = Regex.Matches(page.Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
            .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
        // Fields alternate name and value. Later pairs overwrite hidden fields and earlier pairs,
        // which is how a test's changes replace AddModification's defaults.
        for (int i = 0; i < fields.Length; i += 2)
        {
            form[fields[i]] = fields[i + 1];
        }
        // The form is posted to its action attribute, resolved against the page's URL, with every
        // key and value percent-encoded.
        return Send(new Uri(page.Url, page.Find("<form[^>]*action=\"([^\"]*)\"")).ToString(),
            string.Join("&", form.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
    }

    private static Page AddModification(string key, params string[] changes)
    {
        // The defaults make a valid Node modification whose XPath name matches the key in its
        // value, and they press OK. The add-field test shows a mismatched name is rejected.
        string[] fields = { "txtName", "add[@key='" + key + "']", "txtPath", "configuration/appSettings", "txtValue", "<add key=\"" + key + "\" value=\"Test\" />",
            "txtOwner", "Admin", "txtSequence", "0", "lstTypes", "Node", "btnOK", "OK" };
        // A fresh GET of the add page supplies the hidden form state for the post.
        return Post(Send(Add), fields.Concat(changes).ToArray());
    }

    [Fact]
    public void ListsTheSelectedWebApplicationsModifications()
    {
        AddModification("Listed");
        Page first = Send(Mods);
        // Without a query the list shows App1, and its add link carries that web application.
        Assert.Equal("AddConfigMod.aspx?WebApp=" + App1, first.Find("id=\"btnAddConfigMod\" href=\"([^\"]*)\""));
        // The body is decoded because the page encodes each & in the href as &amp;; a Node
        // modification is listed as EnsureChildNode.
        Assert.Contains("DisplayConfigMod.aspx?WebApp=" + App1 + "&Name=add[@key='Listed']&Type=EnsureChildNode&Path=configuration/appSettings", HttpUtility.HtmlDecode(first.Html));
        Assert.Contains("<td>EnsureChildNode</td><td>configuration/appSettings</td><td>Admin</td>", first.Html);
        Page second = Send(Mods + "?WebApplicationId=" + App2);
        Assert.Equal("AddConfigMod.aspx?WebApp=" + App2, second.Find("id=\"btnAddConfigMod\" href=\"([^\"]*)\""));
        Assert.DoesNotContain("Listed", second.Html);
    }

    [Fact]
    public void AddsAModificationOnceThenBackToTheList()
    {
        // A successful add redirects back to the list page, where the new key appears as a link.
        Page added = AddModification("Mode");
        Assert.EndsWith(Mods, added.Url.AbsolutePath);
        Assert.Contains("add[@key='Mode']</a>", HttpUtility.HtmlDecode(added.Html));
        Assert.Equal("Modification already exists in collection.", AddModification("Mode").Message);
        Assert.EndsWith(Mods, Post(Send(Add), "btnCancel", "Cancel").Url.AbsolutePath);
    }

    [Fact]
    public void AddPageChecksEachField()
    {
        // Each call changes one field from the valid defaults, so each message belongs to that
        // field; afterwards none of the attempts may appear in the list.
        Assert.Equal("Name is required.", AddModification("Checked", "txtName", "").Message);
        Assert.Equal("Sequence is invald.", AddModification("Checked", "txtSequence", "x").Message);
        Assert.Equal("Select a type.", AddModification("Checked", "lstTypes", "").Message);
        Assert.StartsWith("Name must be a valid XPath expression", AddModification("Checked", "txtName", "add[@key='Other']").Message);
        Assert.DoesNotContain("Checked", Send(Mods).Html);
    }

    [Fact]
    public void ShowsAndDeletesAModification()
    {
        Page list = AddModification("Gone");
        // The details link is found by the key in its href.
        Page details = Send(new Uri(list.Url, list.Find("href=\"(DisplayConfigMod[^\"]*Gone[^\"]*)\"")).ToString());
        Assert.Contains("value=\"add[@key=&#39;Gone&#39;]\"", details.Html);
        Assert.Contains("&lt;add key=&quot;Gone&quot; value=&quot;Test&quot; /&gt;", details.Html);
        Assert.Contains("value=\"EnsureChildNode\"", details.Html);
        Page deleted = Post(details, "btnDelete", "Delete");
        Assert.EndsWith(Mods, deleted.Url.AbsolutePath);
        Assert.DoesNotContain("Gone", deleted.Html);
        // The details page is posted again after the delete, reusing its old form state, so the
        // second delete finds nothing.
        Assert.Equal("Modification not found in collection.", Post(details, "btnDelete", "Delete").Message);
        Assert.EndsWith(Mods, Post(details, "btnCancel", "Cancel").Url.AbsolutePath);
    }

    private static string Database(Page page, int index)
    {
        // Returns the value of the index-th option whose value starts with %7B, taken as written
        // in the page and not decoded.
        return Regex.Matches(page.Html, "<option[^>]*value=\"(%7B[^\"]*)\"")[index].Groups[1].Value;
    }

    private static Page Pick(Page page, int database)
    {
        // Naming the dropdown in __EVENTTARGET mimics the postback a selection change makes,
        // without pressing the create button.
        return Post(page, "DdlContentDatabases", Database(page, database), "__EVENTTARGET", "DdlContentDatabases");
    }

    private static string Counts(Page page)
    {
        // Formats the current count, the maximum and the warning level as "current/max/warning".
        return page.Find("id=\"lblCurrentNumberOfSites\">(.*?)<") + "/" + page.Find("id=\"lblMaxSiteCount\">(.*?)<") + "/" + page.Find("id=\"lblSiteLevelWarning\">(.*?)<");
    }

    [Fact]
    public void ShowsTheChosenContentDatabasesSiteCounts()
    {
        Page second = Pick(Send(CreateSite), 1);
        // Only the limits are fixed; the current count can be any number because the server state
        // is shared.
        Assert.Matches("^\\d+/50/40$", Counts(second));
        Assert.Matches("^\\d+/15000/9000$", Counts(Pick(second, 0)));
    }

    [Fact]
    public void CreatesTheSiteCollectionInTheChosenDatabase()
    {
        // The first database's counts are taken after switching away and back, so they come from
        // the same postback path as the later comparison.
        Page first = Pick(Pick(Send(CreateSite), 1), 0);
        Page second = Pick(first, 1);
        Page created = Post(second, "DdlContentDatabases", Database(second, 1), "TxtTitle", "Projects", "TxtUrl", "projects", "BtnCreateSiteInDB", "Create");
        Assert.Equal(2, Regex.Matches(created.Html, "\\(Online\\)</option>").Count);
        Page secondAfter = Pick(created, 1);
        // Creating a site in the second database raises its count by one and leaves the first
        // database's counts unchanged.
        Assert.Equal(int.Parse(Counts(second).Split('/')[0]) + 1, int.Parse(Counts(secondAfter).Split('/')[0]));
        Assert.Equal(Counts(first), Counts(Pick(secondAfter, 0)));
    }

    [Fact]
    public void PrintsThePickedViewOfTheList()
    {
        // Without a Referer the page shows no Go Back link.
        Assert.DoesNotContain("Go Back", Send("/_layouts/PrintList.aspx").Html);
        Page missing = Send("/_layouts/PrintList.aspx", referer: "http://127.0.0.1:8181/Lists/Tasks/AllItems.aspx");
        // The pattern captures from the first <p> after the form tag to the end of the page.
        Assert.Contains("The list ID parameter ('list') is missing", missing.Find("<form.*?(<p>.*)"));
        Assert.Contains("<a href=\"http://127.0.0.1:8181/Lists/Tasks/AllItems.aspx\" title=\"Go Back\">", missing.Html);
        Page list = Send("/_layouts/PrintList.aspx?list=%7Bb1f3c5d7-e9a1-4b3c-8d5e-f7a9b1c3d5e7%7D");
        Assert.Equal("Print Tasks", list.Find("<title>(.*?)</title>"));
        Assert.Contains("<option value=\"Active Tasks\">", list.Html);
        // Picking a view by postback renders its items as a table and adds the print script.
        Page printed = Post(list, "ViewList", "All Tasks", "__EVENTTARGET", "ViewList");
        Assert.Contains("<tr><th>Title</th><th>AssignedTo</th><th>Status</th></tr><tr><td>Write the report</td><td>1;#Alice</td><td>In Progress</td></tr>", printed.Html);
        Assert.Contains("window.print();", printed.Html);
        // Posting the placeholder option as a view name yields the error text instead of a table.
        Page error = Post(list, "ViewList", "Select a View...", "__EVENTTARGET", "ViewList");
        Assert.Contains("<p>There was an error loading the list information: <br />View &#39;Select a View...&#39; does not exist", error.Html);
    }

    [Fact]
    public void WebPartHidesTheMenusAndItemsTurnedOff()
    {
        string html = Send("/Lists/Tasks/AllItems.aspx").Html;
        foreach (string shown in new[] { "New Item", "Upload Document", "Upload Multiple Documents", "Create Column", "List Settings", "Add Questions" })
        {
            // Each item shown must appear as the whole text of a list element, while each hidden
            // one must be absent anywhere in the page.
            Assert.Contains(">" + shown + "</li>", html);
        }
        foreach (string hidden in new[] { "New Folder", "Actions", "Alert Me", "Create View" })
        {
            Assert.DoesNotContain(hidden, html);
        }
    }
}
