/*
 * Unit tests that feed hand-written HTML to each plug-in's GetLevel and check which DownloadDetail
 * entries come out, in what order and which are preselected. Further tests cover URL building,
 * tree-node formatting, subtitle extraction, login post strings and the choice of account. Level
 * wraps GetLevel and discards its out values; the theory test calls GetLevel directly to check
 * them. The last tests pin the BasePlugin defaults that derived plug-ins fall back on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FileListDownloader.Library;
using Xunit;

namespace FileListDownloader.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Uses a fixed page URL and throws away lastActivity, reason and state, so callers check
        /// only the list.
        /// </summary>
        private static List<DownloadDetail> Level(BasePlugin plugin, string page, int level, DownloadDetail parent)
        {
            DateTime lastActivity;
            string reason;
            int state;
            return plugin.GetLevel("http://site/page", parent, page, level, out lastActivity, out reason, out state);
        }

        [Fact]
        public void RealityLapseListsBoxesThenTheFirstFileOfEachList()
        {
            RealityLapsePlugin.RealityLapsePlugin plugin = new RealityLapsePlugin.RealityLapsePlugin();
            // A box without a link is skipped, so three boxes give two entries, and the entries
            // come preselected.
            List<DownloadDetail> boxes = Level(plugin,
                "<div class=\"box-short-bright\"><h2>One</h2><a href=\"/s/one\">x</a></div>" +
                "<div class=\"box-short-bright\"><h2>No link</h2></div>" +
                "<div class=\"box-short-bright\"><h2>Two</h2><a href=\"/s/two\">y</a></div>", 0, null);
            Assert.Equal(2, boxes.Count);
            Assert.Equal("One", boxes[0].Title);
            Assert.Equal("/s/two", boxes[1].UrlDetail);
            Assert.True(boxes[1].SelectedDownload);

            // At level 1 only the first file of the list is returned, with the same link as detail
            // and download, and it is not preselected.
            List<DownloadDetail> files = Level(plugin,
                "<ul style=\"list-style-type:square; padding: 5px; margin-left: 25px\">" +
                "<li><a href=\"http://f/[Sub] a.mkv\">a.mkv</a></li><li><a href=\"http://f/b.mkv\">b.mkv</a></li></ul>", 1, boxes[0]);
            DownloadDetail file = Assert.Single(files);
            Assert.Equal("a.mkv", file.Title);
            Assert.Equal("http://f/[Sub] a.mkv", file.UrlDownload);
            Assert.Equal(file.UrlDownload, file.UrlDetail);
            Assert.False(file.SelectedDownload);
        }

        [Fact]
        public void RealityLapseUrlsNodesAndSubtitles()
        {
            RealityLapsePlugin.RealityLapsePlugin plugin = new RealityLapsePlugin.RealityLapsePlugin();
            // A relative path is prefixed with the site root at level 1, an absolute link is kept
            // at level 2, and level 3 gives "".
            Assert.Equal("http://www.realitylapse.com/s/one", plugin.GetAbsoluteUrl(1, "/s/one", null));
            Assert.Equal("http://f/a", plugin.GetAbsoluteUrl(2, "http://f/a", null));
            Assert.Equal("", plugin.GetAbsoluteUrl(3, "/s/one", null));

            TreeNode node = new TreeNode();
            plugin.FormatTreeNode(0, null, new DownloadDetail { Title = "One", UrlDetail = "/s/one", SelectedDownload = true }, node);
            // The text is "(size MB) Title (UrlDetail)", where a zero size shows "0 MB"; the same
            // node is reused, and the colour goes back to black once the entry is not selected.
            Assert.Equal("(0 MB) One (/s/one)", node.Text);
            Assert.Equal(Color.Red, node.ForeColor);
            plugin.FormatTreeNode(0, null, new DownloadDetail { Title = "One", UrlDetail = "/s/one" }, node);
            Assert.Equal(Color.Black, node.ForeColor);

            // The subtitle is the bracketed or parenthesised prefix of the name, and "" when there
            // is none.
            Assert.Equal("Sub", plugin.GetSubtitle("[Sub] a.mkv"));
            Assert.Equal("Sub", plugin.GetSubtitle("(Sub) a"));
            Assert.Equal("", plugin.GetSubtitle("a.mkv"));
        }

        [Fact]
        public void AnimeAccessListsStreamsThenPreselectsOneVariant()
        {
            AnimeAccessPlugin.AnimeAccessPlugin plugin = new AnimeAccessPlugin.AnimeAccessPlugin();
            List<DownloadDetail> streams = Level(plugin,
                "<a class=\"download-link\" href=\"/view/A1\">Show A</a><a class=\"download-link\" href=\"/view/B2\">Show B</a>", 0, null);
            Assert.Equal(2, streams.Count);
            Assert.Equal("Show A", streams[0].Title);
            Assert.Equal("/view/B2", streams[1].UrlDetail);
            // Stream entries are marked for crawling, which is what lets Program follow them.
            Assert.True(streams[0].Crawl);

            // The comment link inside the third block adds no entry of its own.
            List<DownloadDetail> files = Level(plugin,
                "<div class=\"c_h2\"><a href=\"/d/1/A1\">Show 01 small</a> Size: <b>100 MB</b></div>" +
                "<div class=\"c_h2\"><a href=\"/d/2/A1\">Show 01 Raw 720p</a> Size: <b>400 MB</b></div>" +
                "<div class=\"c_h2\"><a href=\"/d/3/A1\">Show 01 1080p</a><a href=\"/d/3/A1/comment\">Comments</a> Size: <b>700 MB</b></div>" +
                "<div class=\"c_h2\"><a href=\"/d/4/A1\">Show 01 720p</a> Size: <b>300 MB</b></div>", 1, streams[0]);
            // Sorted by size, largest first: 700, 400, 300 and 100 MB.
            Assert.Equal(new[] { "/d/3/A1", "/d/2/A1", "/d/4/A1", "/d/1/A1" }, files.ConvertAll(f => f.UrlDetail).ToArray());
            // Only the 300 MB "720p" entry is preselected, not the larger "1080p" or "Raw 720p"
            // ones.
            Assert.Equal(new[] { false, false, true, false }, files.ConvertAll(f => f.SelectedDownload).ToArray());
            Assert.Equal(300f, files[2].Size);
        }

        [Fact]
        public void AnimeAccessDownloadPageGivesTheLinkInTheTitleFolder()
        {
            AnimeAccessPlugin.AnimeAccessPlugin plugin = new AnimeAccessPlugin.AnimeAccessPlugin();
            DownloadDetail parent = new DownloadDetail { Title = "Show 01", UrlDetail = "/d/4/A1" };
            string page = "<p>Show 01 ( 300 MB)</p><a href=\"http://f/a.mkv\">Download File</a><a href=\"http://f/b.mkv\">Download File</a>";
            // Only the first download link is used. Its size comes from "( 300 MB)", its title
            // from the parent, and its Directory is the last segment of the parent's UrlDetail
            // ("A1" from "/d/4/A1").
            DownloadDetail link = Assert.Single(Level(plugin, page, 2, parent));
            Assert.Equal("http://f/a.mkv", link.UrlDownload);
            Assert.Equal(300f, link.Size);
            Assert.Equal("A1", link.Directory);
            Assert.Equal("Show 01", link.Title);
            // Without a parent no link is produced.
            Assert.Empty(Level(plugin, page, 2, null));
            // Relative and absolute view URLs give the same folder.
            foreach (string view in new[] { "/view/A1", "http://www.anime-access.com/view/A1" })
                Assert.Equal("A1", Assert.Single(Level(plugin, page, 2, new DownloadDetail { UrlDetail = view })).Directory);
            // The login values are URL-encoded, so "&", "+", "=" and "%" survive the round trip
            // through ParseQueryString.
            System.Collections.Specialized.NameValueCollection form = System.Web.HttpUtility.ParseQueryString(plugin.GetLoginPostString("", "a&b", "p+q=%"));
            Assert.Equal("a&b", form["username"]);
            Assert.Equal("p+q=%", form["password"]);
        }

        /// <summary>
        /// Each row gives the page text, the expected reason and state, and how many minutes back
        /// lastActivity should lie, where -1 means DateTime.MinValue. The login page is the only
        /// case with state 1, which Program answers by logging in again; a 5 minute wait puts
        /// lastActivity 11 minutes back.
        /// </summary>
        [Theory]
        [InlineData("You have reached your daily download limit of 2 files", "You have reached your daily download limit", 0, 0)]
        [InlineData("You are currently downloading a file", "You are currently downloading a file", 0, 0)]
        [InlineData("<title>Login | Anime-Access.com</title>", "Relogin Needed", 1, -1)]
        [InlineData("<div style=\"background: url(/img/delete.png) no-repeat\">Wait <span style=\"font-size: 18px\">5</span> minutes</div>",
            "Please wait for 5 minutes before you can download", 0, 11)]
        [InlineData("<p>nothing</p>", "Unknown reason", 0, -1)]
        public void AnimeAccessDownloadPageOutcomes(string page, string expectedReason, int expectedState, int minutesBack)
        {
            DateTime lastActivity;
            string reason;
            int state;
            List<DownloadDetail> links = new AnimeAccessPlugin.AnimeAccessPlugin().GetLevel("u", new DownloadDetail { UrlDetail = "/d/4/A1" },
                page, 2, out lastActivity, out reason, out state);
            Assert.Empty(links);
            Assert.Equal(expectedReason, reason);
            Assert.Equal(expectedState, state);
            if (minutesBack < 0)
                Assert.Equal(DateTime.MinValue, lastActivity);
            else
                Assert.InRange((DateTime.Now.AddMinutes(-minutesBack) - lastActivity).TotalSeconds, -1, 5);
        }

        [Fact]
        public void AnimeAccessSkipsAccountsActiveInTheLast15Minutes()
        {
            AnimeAccessPlugin.AnimeAccessPlugin plugin = new AnimeAccessPlugin.AnimeAccessPlugin();
            Dictionary<string, LoginDetail> users = new Dictionary<string, LoginDetail>();
            // 14 and 16 minutes fall on either side of the 15 minute window; crawl levels and
            // download use the same rule, and when every account is recent both give null.
            users["busy"] = new LoginDetail { Username = "busy", LastActivity = DateTime.Now.AddMinutes(-14) };
            users["free"] = new LoginDetail { Username = "free", LastActivity = DateTime.Now.AddMinutes(-16) };
            Assert.Equal("free", plugin.GetUserForCrawl(users, 0).Username);
            Assert.Equal("free", plugin.GetUserForCrawl(users, 1).Username);
            Assert.Equal("free", plugin.GetUserForDownload(users).Username);
            users["free"].LastActivity = DateTime.Now;
            Assert.Null(plugin.GetUserForDownload(users));
            Assert.Null(plugin.GetUserForCrawl(users, 0));
        }

        [Fact]
        public void BrilaLioListsRowsThenEncodesTheFileName()
        {
            BrilaLio.BrilaLio plugin = new BrilaLio.BrilaLio();
            // Each row with a link becomes an entry, and the trailing empty row is skipped.
            List<DownloadDetail> rows = Level(plugin,
                "<table><tr><td><a href=\"/animeDownload/download/1/One\">One</tr>" +
                "<tr><td><a href=\"/animeDownload/download/2/Two\">Two</tr><tr></table>", 0, null);
            Assert.Equal(2, rows.Count);
            Assert.Equal("/animeDownload/download/1/One", rows[0].UrlDetail);
            Assert.Equal("Two", rows[1].Title);
            Assert.Equal("http://brilalio.info/animeDownload/download/1/One", plugin.GetAbsoluteUrl(1, rows[0].UrlDetail, rows[0]));

            // The first content block has no link and yields nothing; each link takes its title
            // from the parent row.
            List<DownloadDetail> links = Level(plugin,
                "<div class=\"content_text\">x</div><div class=\"content_text\"><center><b>One 01</b></center>" +
                "<a href=\"/animeDownload/files/a b[1].mkv\">[Click here to download]</a></div>" +
                "<div class=\"content_text\"> <a href=\"/animeDownload/files/a%20b.mkv\">[Click here to download]</a></div>", 1, rows[0]);
            // Spaces and brackets are percent-encoded, while an already encoded name stays as it
            // is, without double encoding.
            Assert.Equal(new[] { "/animeDownload/files/a%20b%5B1%5D.mkv", "/animeDownload/files/a%20b.mkv" }, links.ConvertAll(l => l.UrlDownload).ToArray());
            Assert.Equal("One", links[0].Title);
        }

        [Fact]
        public void HsbSitezSelectsTheLargestMirrorOfEachBox()
        {
            // {0} is the box title and {1} and {2} the sizes of its two mirrors, with the
            // irregular spacing and &nbsp; runs the parser has to get past.
            string box = "<div class=\"fc_links\"><h3>{0}</h3>" +
                "<b>Original Url: </b> \t&nbsp; http://m/{0}1<BR><b>Filesize: </b>  \t&nbsp; &nbsp; &nbsp;  &nbsp;  &nbsp;{1} M.B.<BR>" +
                "<b>Original Url: </b> \t&nbsp; http://m/{0}2<BR><b>Filesize: </b>  \t&nbsp; &nbsp; &nbsp;  &nbsp;  &nbsp;{2} M.B.<BR></div>";
            List<DownloadDetail> links = Level(new HsbSitez.HsbSitez(), string.Format(box, "A", 10, 20) + string.Format(box, "B", 40, 30), 0, null);
            // Boxes keep page order; inside each box the mirrors are ordered largest first and
            // only the largest is selected, so sizes 10 and 20 give A2 then A1, and 40 and 30 give
            // B1 then B2.
            Assert.Equal(new[] { "http://m/A2", "http://m/A1", "http://m/B1", "http://m/B2" }, links.ConvertAll(l => l.UrlDetail).ToArray());
            Assert.Equal(new[] { true, false, true, false }, links.ConvertAll(l => l.SelectedDownload).ToArray());
            Assert.Equal("http://m/B1", links[2].UrlDownload);
            Assert.Equal("B", links[2].Title);
            Assert.Equal(40f, links[2].Size);

            // A size that cannot be read becomes 0.
            List<DownloadDetail> unsized = Level(new HsbSitez.HsbSitez(), string.Format(box, "C", 50, 60).Replace("60 M.B.", "?"), 0, null);
            Assert.Equal(new[] { 50f, 0f }, unsized.ConvertAll(l => l.Size).ToArray());
        }

        [Fact]
        public void LoginDetailCollectionOverTheBasePlugin()
        {
            BasePlugin plugin = new BasePlugin();
            Dictionary<string, LoginDetail> users = new Dictionary<string, LoginDetail>();
            // The collection works on the dictionary itself, so accounts added later and removals
            // show on both sides.
            LoginDetailCollection logins = new LoginDetailCollection(users);
            Assert.Null(logins.GetUserForCrawl(plugin, 0));
            Assert.Null(logins.GetUserCookieForCrawl(plugin, 0));
            Assert.Null(logins.GetUserForDownload(plugin));

            foreach (string name in new[] { "a", "b", "c" })
                users[name] = new LoginDetail { Username = name, CookieContainer = new System.Net.CookieContainer() };
            // Index 1 gives the second account added; out-of-range indexes give null instead of
            // throwing.
            Assert.Equal("b", logins[1].Username);
            Assert.Null(logins[3]);
            Assert.Null(logins[-1]);
            // BasePlugin hands the first account to any crawl level, even 5.
            Assert.Equal("a", logins.GetUserForCrawl(plugin, 5).Username);
            Assert.Same(users["a"].CookieContainer, logins.GetUserCookieForCrawl(plugin, 0));
            logins.Remove(0);
            Assert.Equal("b", logins[0].Username);
            Assert.Equal("b", logins.GetUserForCrawl(plugin, 0).Username);
            Assert.Equal("b", logins.GetUserForDownload(plugin).Username);
            // Removing by index also deletes the account from the dictionary.
            logins.Remove(0);
            Assert.False(users.ContainsKey("b"));
            logins.Remove(users["c"]);
            Assert.Equal(0, logins.Count);
        }

        [Fact]
        public void BasePluginDefaults()
        {
            BasePlugin plugin = new BasePlugin();
            // BasePlugin finds no entries in any page.
            Assert.Empty(Level(plugin, "<a href=\"x\">", 0, null));
            Assert.Equal("username=u&password=p", plugin.GetLoginPostString("", "u", "p"));
            // The default post string reads a user and a password after the page, so a call with
            // fewer values throws.
            Assert.Throws<IndexOutOfRangeException>(() => plugin.GetLoginPostString("", "u"));
            Assert.Equal("/x", plugin.GetAbsoluteUrl(4, "/x", null));
            TreeNode node = new TreeNode("keep");
            DownloadDetail detail = new DownloadDetail { Title = "T", UrlDetail = "/d", UrlDownload = "/f" };
            // At level 2 the default formatting leaves the node untouched; level 0 shows
            // "Title(UrlDetail)" and level 1 shows only the download link.
            plugin.FormatTreeNode(2, null, detail, node);
            Assert.Equal("keep", node.Text);
            plugin.FormatTreeNode(0, null, detail, node);
            Assert.Equal("T(/d)", node.Text);
            plugin.FormatTreeNode(1, null, detail, node);
            Assert.Equal("/f", node.Text);
            Assert.True(plugin.IsDefaultSelect(detail));
            Assert.Equal("u", plugin.ResolveEncryptedLink("u"));
        }
    }
}
