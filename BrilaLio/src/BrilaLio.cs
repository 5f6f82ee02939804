/*
 * A two-level crawler plugin for brilalio.info that turns a listing page into one entry per linked
 * title and then turns each title's detail page into direct download entries. At level 0 GetLevel
 * returns detail links relative to the site; GetAbsoluteUrl then prefixes the host for levels 1
 * and 2, and at level 1 the parsed download link is also given a percent-encoded file name. Login
 * is switched off in the constructor, and every login hook returns an empty string or null.
 * FormatTreeNode labels level-0 tree nodes and colours them by their selection state.
 */
namespace BrilaLio
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing;
    using FileListDownloader.Library;

    public class BrilaLio : BasePlugin
    {
        /// <summary>
        /// Sets fixed plugin settings: no login at either stage, an empty proxy, file names kept as
        /// given, and a parallel override of 1.
        /// </summary>
        public BrilaLio()
            : base()
        {
            this.PluginName = "http://Brilalio.info Plugin (Free Users)";
            this.DownloadLinkLevel = 1;
            this.CrawlLevelNeedLogin = false;
            this.DownloadLevelNeedLogin = false;
            this.OverrideMaxParallel = 1;
            this.Proxy = ProxyMode.EmptyProxy;
            this.ReplaceFilename = false;
        }

        public override List<DownloadDetail> GetLevel(string currentUrl, DownloadDetail parent, string pageData, int level, out DateTime lastActivity, out string reason, out int state)
        {
            // The out values start as defaults (minimum time, no reason, state 0), and no branch
            // below changes them.
            lastActivity = DateTime.MinValue;
            reason = string.Empty;
            state = 0;

            List<DownloadDetail> ret = new List<DownloadDetail>();
            
            if (level == 0)
            {
                // Each returned piece is treated as the text after the download-link prefix, cut
                // off at the next row start, so one piece stands for one listing row.
                List<string> tags = TextUtil.GetTagContentFromStart(pageData, "<a href=\"/animeDownload/download", "<tr>");
                foreach (string s in tags)
                {
                    // The title is the first text between the attribute's closing quote-bracket
                    // and the row end; it stays empty if none is found.
                    List<string> titles = TextUtil.GetTagContentFromStart(s, "\">", "</tr>");
                    string title = string.Empty;
                    if (titles.Count > 0)
                        title = titles[0];

                    // The prefix is put back in front of everything before the first
                    // quote-bracket, so a piece such as "?id=5\">Name" gives
                    // "/animeDownload/download?id=5". A piece with no quote-bracket makes IndexOf
                    // return -1, and Substring then throws.
                    string url = "/animeDownload/download" + s.Substring(0, s.IndexOf("\">"));
                    ret.Add(new DownloadDetail()
                    {
                        CurrentUrl = currentUrl,
                        Title = title,
                        UrlDetail = url,
                        UrlDownload = "",
                        Size = 0f,
                        Crawl = false,
                        SelectedDownload = true,
                    });
                }

                return ret;
            }
            else if (level == 1)
            {
                // Only blocks found by the "content_text" attribute are searched for download
                // links.
                List<string> tags = TextUtil.GetTagWithAttributeContent(pageData, "content_text");
                if (tags.Count > 0)
                {
                    foreach (string s in tags)
                    {
                        // A block is used only if the marker text is found after its first
                        // character, because IndexOf returns 0 for a match at the start and -1 for
                        // no match.
                        if (s.IndexOf("[Click here to download]") > 0)
                        {
                            List<string> titles = TextUtil.GetTagContentFromStart(s, "<center><b>", "</b>");
                            string title = string.Empty;
                            if (titles.Count > 0)
                                title = titles[0];

                            // Only the first link under "/animeDownload/" in the block is used; if
                            // there is none, url stays empty.
                            List<string> urls = TextUtil.GetTagContentFromStart(s, "<a href=\"/animeDownload/", "\">");
                            string url = string.Empty;
                            if (urls.Count > 0)
                                url = "/animeDownload/" + urls[0];

                            // Url encoded name.
                            int index = url.LastIndexOf("/");
                            // Only the last path segment is encoded, so the directory slashes stay
                            // intact. It is unescaped first, so a name that the page already encodes
                            // is not encoded twice. For example, "/animeDownload/x/a b.mkv" and
                            // "/animeDownload/x/a%20b.mkv" both become "/animeDownload/x/a%20b.mkv".
                            string filename = url.Substring(index + 1);
                            filename = Uri.EscapeDataString(Uri.UnescapeDataString(filename));
                            // The encoded name is joined back after the prefix up to and including
                            // the last slash, which is kept unchanged; an empty url stays empty.
                            url = url.Substring(0, index + 1) + filename;

                            // The entry takes its title from the parent level-0 entry, and the
                            // encoded url is used for both the detail and the download address.
                            ret.Add(new DownloadDetail()
                            {
                                CurrentUrl = currentUrl,
                                Title = parent.Title,
                                UrlDetail = url,
                                UrlDownload = url,
                                Size = 0f,
                                Crawl = false,
                                SelectedDownload = true,
                            });
                        }
                    }
                }

                return ret;
            }
            // Levels other than 0 and 1 yield an empty list.
            return ret;
        }

        public override string GetLoginPostString(string pageData, params string[] strings)
        {
            return string.Empty;
        }

        public override string GetLoginUrl()
        {
            return string.Empty;
        }

        public override string GetLoginPostUrl()
        {
            return string.Empty;
        }

        public override string GetSuccessLoginChecker(string username)
        {
            return string.Empty;
        }

        public override string GetAbsoluteUrl(int level, string suburl, DownloadDetail detail)
        {
            if (level == 1)
            {
                return "http://brilalio.info" + suburl;
            }
            if (level == 2)
            {
                return "http://brilalio.info" + suburl;
            }
            // Any other level gives an empty string instead of a url.
            return string.Empty;
        }

        /// <summary>
        /// Only level-0 nodes get a label and a colour; nodes at other levels, and objects that are
        /// not TreeNode, are left unchanged.
        /// </summary>
        public override void FormatTreeNode(int level, DownloadDetail parent, DownloadDetail current, object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;
                if (level == 0)
                {
                    node.Text = current.Title + " (" + current.UrlDetail + ")";
                    if (current.SelectedDownload)
                        FormatSelected(node);
                    else
                        FormatUnSelected(node);
                }
            }
        }

        /// <summary>
        /// Selected nodes are drawn in red, and FormatUnSelected draws the others in black.
        /// </summary>
        public override void FormatSelected(object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;
                node.ForeColor = Color.Red;
            }
        }

        public override void FormatUnSelected(object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;
                node.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// No user is returned for crawling or downloading, which matches the constructor's
        /// settings that need no login.
        /// </summary>
        public override LoginDetail GetUserForCrawl(Dictionary<string, LoginDetail> listUsers, int level)
        {
            return null;
        }

        public override LoginDetail GetUserForDownload(Dictionary<string, LoginDetail> listUsers)
        {
            return null;
        }

        /// <summary>
        /// Every entry is selected by default, just as GetLevel sets SelectedDownload to true.
        /// </summary>
        public override bool IsDefaultSelect(DownloadDetail dt)
        {
            return true;
        }

        public override string GetSubtitle(string filename)
        {
            return string.Empty;
        }

        /// <summary>
        /// Links are passed back unchanged, because this site's urls need no decoding step.
        /// </summary>
        public override string ResolveEncryptedLink(string url)
        {
            return url;
        }
    }
}
