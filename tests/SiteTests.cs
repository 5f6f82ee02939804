/*
 * Integration tests that run the example program, DownloadClient and CookieWebClient against a
 * local site stub. SiteFixture starts the stub under mono once for the whole class on a free
 * loopback port, and the tests use it as an HTTP proxy, so requests to the site hosts are answered
 * from files under stubs/site. Served reads those same files, so a download can be compared byte
 * for byte. xUnit builds a new SiteTests instance per test, so each test writes to its own temp
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FileListDownloader.Library;
using Xunit;

namespace FileListDownloader.Tests
{
    /// <summary>
    /// Starts the site stand-in (bin/SiteStub.exe) on a free port of this machine.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        /// <summary>
        /// Two levels above the test binaries.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
        public static readonly string Sites = Path.Combine(Root, "stubs", "site");
        public readonly string Proxy;
        private readonly Process site;

        public SiteFixture()
        {
            // Port 0 lets the system pick a free port, which is released again so the stub can
            // bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            site = Mono(Path.Combine(Root, "bin", "SiteStub.exe"), port.ToString(), Sites);
            // Blocks until the stub prints its first line, taken as the sign that it is serving.
            site.StandardOutput.ReadLine();
            Proxy = "http://127.0.0.1:" + port;
        }

        public static Process Mono(params string[] args)
        {
            // Each argument is quoted so that paths with spaces stay one argument, and standard
            // output is redirected so callers can read it.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + string.Join("\" \"", args) + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            return Process.Start(start);
        }

        public void Dispose()
        {
            if (!site.HasExited)
                site.Kill();
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private const string Alpha = "http://www.anime-access.com/files/X2030E06/[AA]_Show_Alpha_01.mkv";
        private readonly SiteFixture site;
        /// <summary>
        /// Not created here; only a download creates it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public SiteTests(SiteFixture site)
        {
            this.site = site;
        }

        private string Example(params string[] accounts)
        {
            // The example takes the plug-in, the start page, the folder and the proxy, followed by
            // the account pairs.
            List<string> args = new List<string> { Path.Combine(SiteFixture.Root, "bin", "FileListDownloader.Example.exe"),
                Path.Combine(SiteFixture.Root, "bin", "AnimeAccessPlugin.dll"), "http://www.anime-access.com/", folder, site.Proxy };
            args.AddRange(accounts);
            Process example = SiteFixture.Mono(args.ToArray());
            // All output is read before waiting, and the run must finish within 60 seconds with
            // exit code 0.
            string output = example.StandardOutput.ReadToEnd();
            Assert.True(example.WaitForExit(60000));
            Assert.Equal(0, example.ExitCode);
            return output;
        }

        private static byte[] Served(string url)
        {
            // Host plus path maps a URL onto a file under stubs/site.
            return File.ReadAllBytes(Path.Combine(SiteFixture.Sites, new Uri(url).Host + new Uri(url).LocalPath));
        }

        [Fact]
        public void ExampleLogsInCrawlsAndDownloadsThePreselectedFile()
        {
            // The first pair has a wrong password and fails once, and the second pair logs in. The
            // preselected entry is printed at level 1 in red, and the file is saved under the
            // folder named by the entry's Directory.
            string output = Example("bob", "wrong", "alice", "secret");
            Assert.Contains("Login bob: failed (1)", output);
            Assert.Contains("Login alice: ok", output);
            Assert.Contains("  (200 MB) [AA] Show Alpha 01 [480p].mkv (/download/3/X2030E06) [Red]", output);
            Assert.Contains("subtitle: AA", output);
            Assert.Equal(Served(Alpha), File.ReadAllBytes(Path.Combine(folder, "X2030E06", "[AA]_Show_Alpha_01.mkv")));
            Assert.Equal(2, Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void ExampleLeavesOutAWrongPassword()
        {
            // With no account logged in nothing is downloaded and the folder is never created.
            string output = Example("alice", "wrong");
            Assert.Contains("Login alice: failed (1)", output);
            Assert.DoesNotContain("saved", output);
            Assert.False(Directory.Exists(folder));
        }

        private DownloadClient Download(string url, string file, int start, EventHandler<DownloadStatusEventArgs> error,
            bool replaceFilename, EventHandler<ProgressChangedEventArgs> progress)
        {
            // No parent, entry, cookies or referring page; the start offset is the byte where
            // writing resumes.
            DownloadClient download = new DownloadClient(null, null, null, url, file, start, null);
            download.Proxy = new WebProxy(site.Proxy);
            download.Directory = folder;
            download.ReplaceFilename = replaceFilename;
            download.Error += error;
            download.ProgressChanged += progress;
            ManualResetEvent done = new ManualResetEvent(false);
            download.Complete += delegate { done.Set(); };
            download.Error += delegate { done.Set(); };
            download.Start();
            // Waits up to 30 seconds for Complete or Error.
            Assert.True(done.WaitOne(30000));
            return download;
        }

        [Fact]
        public void DownloadClientDownloadsResumesAndReportsErrors()
        {
            string url = "http://www.hsbsitez.com/mirror2/Hsb_Alpha.zip";
            string file = Path.Combine(folder, "a.zip");
            bool error = false;
            DownloadClient whole = Download(url, file, 0, delegate { error = true; }, false, null);
            Assert.False(error || whole.IsError);
            Assert.Equal(Served(url), File.ReadAllBytes(file));

            // The file is cut to its first two bytes and resumed from offset 2; the result must
            // equal the whole file.
            File.WriteAllBytes(file, new byte[] { (byte)'H', (byte)'s' });
            List<int> reports = new List<int>();
            ManualResetEvent full = new ManualResetEvent(false);
            Download(url, file, 2, null, false, delegate(object sender, ProgressChangedEventArgs e)
            {
                lock (reports) reports.Add(e.Progress);
                if (e.Progress == 100) full.Set();
            });
            Assert.Equal(Served(url), File.ReadAllBytes(file));
            // Progress is waited for separately from Complete, and no report may pass 100.
            Assert.True(full.WaitOne(30000));
            lock (reports) Assert.True(reports.TrueForAll(p => p <= 100));

            // With ReplaceFilename the file is saved under the URL's name in Directory, not under
            // the given name.
            Download(url, Path.Combine(folder, "given.zip"), 0, null, true, null);
            Assert.Equal(Served(url), File.ReadAllBytes(Path.Combine(folder, "Hsb_Alpha.zip")));

            // A bare file name is placed inside Directory.
            Download(url, "bare.zip", 0, null, false, null);
            Assert.Equal(Served(url), File.ReadAllBytes(Path.Combine(folder, "bare.zip")));

            DownloadClient missing = Download(url + ".missing", file + ".missing", 0, delegate { error = true; }, false, null);
            Thread.Sleep(1000);
            // A missing file raises Error and sets IsError, and the download is not completed.
            Assert.True(error && missing.IsError && !missing.IsCompleted);

            DownloadClient queued = new DownloadClient(null, null, null, url, file, 0, null);
            // Cancelling before Start still marks the download cancelled.
            queued.Cancel();
            Assert.True(queued.IsCancelled);
        }

        [Fact]
        public void CookieWebClientLogsInPostsAndRotatesProxies()
        {
            CookieWebClient client = new CookieWebClient(site.Proxy);
            string reply;
            // Posts the form and returns both the session cookies and the reply.
            CookieContainer cookies = client.GetCookieContainer("http://www.anime-access.com/login", "username=alice&password=secret", out reply);
            Assert.Contains("Welcome, <b>alice</b>", reply);
            Assert.Contains("download-link", client.GetPage("http://www.anime-access.com/", cookies));
            // A fresh, empty container gets the login page instead of the listing.
            Assert.Contains("<title>Login", client.GetPage("http://www.anime-access.com/", new CookieContainer()));
            Assert.Contains("Welcome, <b>bob</b>", client.PostPage("http://www.anime-access.com/login", "username=bob&password=hunter2", new CookieContainer()));

            Assert.False(client.IsError);
            // A failing GET throws WebException, sets IsError and records the proxy in its URI
            // form with a trailing slash.
            Assert.Throws<WebException>(() => client.GetPage("http://www.anime-access.com/missing", cookies));
            Assert.True(client.IsError);
            Assert.Equal(new[] { site.Proxy + "/" }, client.ErrorProxy.ToArray());

            // A comma-separated list starts at the first proxy, and ChangeProxy steps through the
            // list and wraps around.
            CookieWebClient rotating = new CookieWebClient("http://127.0.0.1:1,http://127.0.0.1:2");
            Assert.Equal(1, rotating.Proxy.Address.Port);
            rotating.ChangeProxy();
            Assert.Equal(2, rotating.Proxy.Address.Port);
            rotating.ChangeProxy();
            Assert.Equal(1, rotating.Proxy.Address.Port);
        }
    }
}
