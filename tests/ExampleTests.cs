/*
 * Drives the example end to end: each test copies the example folder, runs the host as a separate
 * process with a query string, and checks the HTML it prints and the site file it leaves behind.
 * xUnit makes a new instance for each test, so the constructor's copy and the delete in Dispose
 * give every test a fresh site.xml, and likes don't carry from one test to the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

// Runs the start command, mono example/bin/Host.exe, on a copy of example/ in a temporary folder.
public class ExampleTests : IDisposable
{
    readonly string site = Path.Combine(Path.GetTempPath(), "AECarousel-" + Guid.NewGuid().ToString("N"));

    public ExampleTests()
    {
        string example = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up the parent folders from the test binaries until one of them contains example.
        while (!Directory.Exists(Path.Combine(example, "example")))
            example = Path.GetDirectoryName(example);
        example = Path.Combine(example, "example");
        foreach (string file in Directory.GetFiles(example, "*", SearchOption.AllDirectories))
        {
            // Each file keeps its path relative to example, so example/bin/Host.exe is copied to
            // bin/Host.exe under the temporary site folder.
            string copy = site + file.Substring(example.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
    }

    public void Dispose()
    {
        Directory.Delete(site, true);
    }

    string Serve(string query)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(site, "bin", "Host.exe") + "\" \"" + query + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        using (Process host = Process.Start(start))
        {
            // Output is read to the end before waiting, because waiting first could block once the
            // redirected output pipe is full.
            string page = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            // A run that printed nothing or only part of a page fails here, before the test checks
            // anything else.
            Assert.Contains("</html>", page);
            return page;
        }
    }

    string SiteFile()
    {
        return File.ReadAllText(Path.Combine(site, "App_Data", "site.xml"));
    }

    string Likes(int id)
    {
        // Parses the current site file on every call, so it sees what the last host process saved.
        return (string)XDocument.Parse(SiteFile()).Descendants("item").Single(i => (int)i.Attribute("id") == id).Attribute("Likes");
    }

    static int Count(string page, string text)
    {
        // Escape makes the text match literally, so the dots and quotes in the script URL count
        // only exact occurrences.
        return Regex.Matches(page, Regex.Escape(text)).Count;
    }

    [Fact]
    public void PageGivesEnabledPartsTheirClassAndOneJQueryInclude()
    {
        string page = Serve("");
        Assert.Contains("<div id='carousel' class='AEIC AEWebpart'>", page);
        Assert.Contains("<div id='second' class='AEIC AEWebpart'>", page);
        Assert.Contains("<div id='archive' class=''>", page);
        Assert.Equal(1, Count(page, "src='https://code.jquery.com/jquery-latest.min.js'"));

        page = Serve("AEdisabled=1");
        Assert.Equal(0, Count(page, "AEIC"));
        Assert.Equal(0, Count(page, "jquery-latest"));
    }

    [Fact]
    public void ToolPaneListsTheSettings()
    {
        string page = Serve("");
        Assert.Contains("<div id=\"carousel_editorPart\">", page);
        Assert.Contains("<dt>Slideshow speed (ms)</dt><dd>4000</dd>", page);
        Assert.Contains("<dt>Thumbnail width (px)</dt><dd>200</dd>", page);
        Assert.DoesNotContain("Install Date", page);
    }

    [Fact]
    public void LikeAddsOneToThePicture()
    {
        Serve("AElike=1");
        // Item 1 giving 5 and then 6 shows that each request adds exactly one and that the count
        // persists in the file from one process to the next.
        Assert.Equal("5", Likes(1));
        Serve("AElike=1");
        Assert.Equal("6", Likes(1));
        Serve("AElike=2");
        Assert.Equal("1", Likes(2));
    }

    [Fact]
    public void LikeOfABadCountOrMissingItemChangesNothing()
    {
        string before = SiteFile();
        Serve("AElike=3");
        Serve("AElike=99");
        // The raw text is compared, so any write that changes the file makes the test fail.
        Assert.Equal(before, SiteFile());
    }
}
