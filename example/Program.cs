/*
 * Runs one plug-in end to end from the command line. Main instantiates the plug-in type found in
 * the given assembly and logs in each user/password pair through the shared CookieWebClient. Only
 * the accounts that succeed go into the LoginDetailCollection. Crawl then walks the site
 * recursively from the start URL, letting the plug-in turn each page into DownloadDetail entries,
 * and either descends into detail pages or hands download links to Download, which blocks until
 * its DownloadClient finishes. All methods share the static fields, so Main must fill them before
 * the first Crawl call, and every failure goes through Fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FileListDownloader.Library;

namespace FileListDownloader.Example
{
    /// <summary>
    /// The host's part, which the project does not hold: loads a plug-in, logs its accounts in,
    /// crawls from a start page down to the download links and downloads them one at a time.
    /// Usage: FileListDownloader.Example.exe &lt;plug-in dll&gt; &lt;start url&gt; &lt;download folder&gt;
    /// &lt;proxy list&gt; [user password]...
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Holds the last exported BasePlugin subclass found, because the loop in Main overwrites
        /// it on each match.
        /// </summary>
        private static BasePlugin plugin;
        /// <summary>
        /// One client serves logins, page fetches and the proxy of every download, so a proxy
        /// change made in Fail affects all later requests.
        /// </summary>
        private static CookieWebClient client;
        /// <summary>
        /// Built once in Main from the accounts that logged in; Crawl asks it for an account on
        /// every page.
        /// </summary>
        private static LoginDetailCollection logins;
        private static string downloadFolder;

        public static int Main(string[] args)
        {
            // The four positional arguments are required; account pairs are optional.
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: FileListDownloader.Example.exe <plug-in dll> <start url> <download folder> <proxy list> [user password]...");
                return 1;
            }

            Assembly asm = GeneralLib.LoadAssemblyFromFile(args[0]);
            foreach (Type type in asm.GetExportedTypes())
            {
                // IsSubclassOf is false for BasePlugin itself, so only a derived type is
                // instantiated.
                if (type.IsSubclassOf(typeof(BasePlugin)))
                    plugin = (BasePlugin)Activator.CreateInstance(type);
            }
            Console.WriteLine("Plug-in: {0}", plugin.PluginName);

            downloadFolder = args[2];
            // The tests pass a comma-separated list here, and ChangeProxy cycles through it.
            client = new CookieWebClient(args[3]);

            Dictionary<string, LoginDetail> accounts = new Dictionary<string, LoginDetail>();
            // Accounts are logged in only when some level needs it; otherwise the collection stays
            // empty and every request goes without cookies.
            if (plugin.CrawlLevelNeedLogin || plugin.DownloadLevelNeedLogin)
            {
                // Pairs start at index 4, and the i + 1 bound drops an unpaired trailing argument:
                // with 7 arguments only 4 and 5 are used and 6 is ignored.
                for (int i = 4; i + 1 < args.Length; i += 2)
                {
                    LoginDetail user = new LoginDetail();
                    user.Username = args[i];
                    user.Password = args[i + 1];
                    // Failed logins are left out, and a repeated username replaces the earlier
                    // entry.
                    if (LogIn(user))
                        accounts[user.Username] = user;
                }
            }
            logins = new LoginDetailCollection(accounts);

            // Level 0 with no parent; deeper levels pass the entry that led to them.
            Crawl(args[1], null, 0);
            return 0;
        }

        /// <summary>
        /// Fetches the login page without cookies so the plug-in can build its post string from it,
        /// then posts that string. The login counts as successful only if the reply contains the
        /// plug-in's success marker for this user. On success the new cookies are stored on the
        /// LoginDetail. On failure LoginFailed grows and the reply is kept for debugging. An
        /// exception goes to Fail and returns false without counting in LoginFailed.
        /// </summary>
        private static bool LogIn(LoginDetail user)
        {
            try
            {
                string page = client.GetPage(plugin.GetLoginUrl(), null);
                string reply;
                CookieContainer cookies = client.GetCookieContainer(plugin.GetLoginPostUrl(),
                    plugin.GetLoginPostString(page, user.Username, user.Password), out reply);
                if (reply.Contains(plugin.GetSuccessLoginChecker(user.Username)))
                {
                    user.SuccessLogin = true;
                    user.CookieContainer = cookies;
                    Console.WriteLine("Login {0}: ok", user.Username);
                    return true;
                }

                user.LoginFailed++;
                user.PageDataDebug = reply;
                Console.WriteLine("Login {0}: failed ({1})", user.Username, user.LoginFailed);
            }
            catch (Exception ex)
            {
                Fail("Login " + user.Username, ex);
            }
            return false;
        }

        private static void Crawl(string url, DownloadDetail parent, int level)
        {
            // Levels above DownloadLinkLevel use the crawl account and that level uses the
            // download account; either may be null, which means an anonymous request.
            LoginDetail user = level < plugin.DownloadLinkLevel
                ? logins.GetUserForCrawl(plugin, level) : logins.GetUserForDownload(plugin);
            List<DownloadDetail> entries;
            try
            {
                DateTime lastActivity;
                string reason;
                int state;
                entries = plugin.GetLevel(url, parent, client.GetPage(url, Cookies(user)), level, out lastActivity, out reason, out state);
                // State 1 is what the plug-in reports for a login page, as the tests show; the
                // account logs in again and the page is fetched and parsed once more with the
                // fresh cookies, and if that login fails the first result stands.
                if (user != null && state == 1 && LogIn(user))
                    entries = plugin.GetLevel(url, parent, client.GetPage(url, user.CookieContainer), level, out lastActivity, out reason, out state);
                if (user != null)
                {
                    // Stored so the plug-in can pass over accounts used recently; the tests pin a
                    // 15 minute window.
                    user.LastActivity = lastActivity;
                    user.ReasonDebug = reason;
                }
                if (!string.IsNullOrEmpty(reason))
                    Console.WriteLine("{0}{1}: {2}", Indent(level), url, reason);
            }
            catch (Exception ex)
            {
                // Any fetch or parse error skips this page and everything below it.
                Fail(url, ex);
                return;
            }

            foreach (DownloadDetail entry in entries)
            {
                // The node is only a vessel for the plug-in's formatting; its colour name is
                // printed when set, so a preselected entry shows e.g. "[Red]".
                TreeNode node = new TreeNode(entry.Title);
                plugin.FormatTreeNode(level, parent, entry, node);
                Console.WriteLine("{0}{1}{2}", Indent(level), node.Text, node.ForeColor.IsEmpty ? "" : " [" + node.ForeColor.Name + "]");

                // An entry with a download link is never crawled further; it is downloaded only
                // when selected or when this is the download level.
                if (!string.IsNullOrEmpty(entry.UrlDownload))
                {
                    if (entry.SelectedDownload || level == plugin.DownloadLinkLevel)
                        Download(parent, entry, level, user);
                }
                else if ((entry.SelectedDownload || entry.Crawl) && level < plugin.DownloadLinkLevel)
                {
                    // Detail entries are followed only below DownloadLinkLevel, which bounds the
                    // recursion depth.
                    Crawl(plugin.GetAbsoluteUrl(level + 1, entry.UrlDetail, entry), entry, level + 1);
                }
            }
        }

        private static void Download(DownloadDetail parent, DownloadDetail entry, int level, LoginDetail user)
        {
            // The link is made absolute for the next level, then passed through the plug-in's
            // resolver, which returns it unchanged in BasePlugin.
            string url = plugin.ResolveEncryptedLink(plugin.GetAbsoluteUrl(level + 1, entry.UrlDownload, entry));
            // A null Directory puts the file straight into the download folder.
            string folder = Path.Combine(downloadFolder, entry.Directory ?? "");
            // The name is the last path segment; LocalPath unescapes it, so "%20" becomes a space.
            string name = Path.GetFileName(new Uri(url).LocalPath);
            string file = Path.Combine(folder, name);

            // Offset 0 always starts a whole download, and the page the entry came from is passed
            // along.
            DownloadClient download = new DownloadClient(parent, entry, Cookies(user), url, file, 0, entry.CurrentUrl);
            download.Proxy = client.Proxy;
            download.Directory = folder;
            download.ReplaceFilename = plugin.ReplaceFilename;
            // The download runs asynchronously; Complete or Error sets this event and WaitOne
            // holds the caller, so downloads run one at a time.
            ManualResetEvent done = new ManualResetEvent(false);
            download.ProgressChanged += delegate(object sender, FileListDownloader.Library.ProgressChangedEventArgs e)
            {
                Console.WriteLine("{0}  {1}%", Indent(level), e.Progress);
            };
            download.Complete += delegate { done.Set(); };
            download.Error += delegate { done.Set(); };
            download.Start();
            done.WaitOne();

            // Needed because the Error handler also releases the wait above.
            if (download.IsError)
            {
                Fail(url, new WebException("Download failed: " + url));
                return;
            }
            Console.WriteLine("{0}  saved {1} ({2} bytes)", Indent(level), file, new FileInfo(file).Length);
            // The plug-in reads a subtitle tag from the file name, e.g. "[Sub] a.mkv" gives "Sub"
            // in the tests.
            string subtitle = plugin.GetSubtitle(name);
            if (!string.IsNullOrEmpty(subtitle))
                Console.WriteLine("{0}  subtitle: {1}", Indent(level), subtitle);
            Tools.WriteNormalLog(string.Format("Downloaded {0} to {1}", url, file));
        }

        private static CookieContainer Cookies(LoginDetail user)
        {
            return user != null ? user.CookieContainer : null;
        }

        private static string Indent(int level)
        {
            // Two spaces per crawl level.
            return new string(' ', level * 2);
        }

        /// <summary>
        /// Every failure is printed, written to the log and switches the shared client to the next
        /// proxy, so the next request leaves through another one.
        /// </summary>
        private static void Fail(string what, Exception ex)
        {
            Console.WriteLine("{0}: {1}", what, ex.Message);
            Tools.WriteException(ex);
            client.ChangeProxy();
        }
    }
}
