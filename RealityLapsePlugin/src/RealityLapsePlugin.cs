/*
 * Turns a site's listing pages into download entries over two crawl levels, with no login.
 * GetLevel runs once per page: at level 0 it splits the page into boxes marked "box-short-bright"
 * and keeps one detail link per box; at level 1 it reads the file list of a detail page.
 * GetAbsoluteUrl turns the links found at each level into full URLs. FormatTreeNode,
 * FormatSelected and FormatUnSelected label and colour WinForms tree nodes. The login hooks return
 * empty URLs and null users, which matches the constructor's flags saying neither crawling nor
 * downloading needs a login.
 */
using System;
using System.Collections.Generic;
using FileListDownloader.Library;
using System.Windows.Forms;
using System.Drawing;

namespace RealityLapsePlugin
{
    public class RealityLapsePlugin : BasePlugin
    {
        public RealityLapsePlugin()
        {
            PluginName = "http://www.realitylapse.com Plugin (Free Users)";
            DownloadLinkLevel = 1;
            CrawlLevelNeedLogin = false;
            DownloadLevelNeedLogin = false;

            OverrideMaxParallel = 0;
            Proxy = ProxyMode.All;

            ReplaceFilename = false;
        }

        public override List<DownloadDetail> GetLevel(string currentUrl, DownloadDetail parent, string pageData, int level,
            out DateTime lastActivity, out string reason, out int state)
        {
            // The out values are set before any branch, so every return path leaves them assigned;
            // later code never changes them.
            lastActivity = DateTime.MinValue;
            reason = String.Empty;
            state = 0;
            
            List<DownloadDetail> listDownloadDetails = new List<DownloadDetail>();

            if (level == 0)
            {
                // Each match is one listing box. A box with no h2 gets an empty title, and a box
                // with no href is skipped.
                List<string> boxshortbright = TextUtil.GetTagWithAttributeContent(pageData, "box-short-bright");
                foreach (string boxinfo in boxshortbright)
                {
                    List<string> titles = TextUtil.GetTagContentFromStart(boxinfo, "<h2>", "</h2>");
                    string title = String.Empty;
                    if (titles.Count > 0)
                        title = titles[0];

                    List<string> suburls = TextUtil.GetAttributeContentWithAttribute(boxinfo, "href=\"", "\"");
                    if (suburls.Count > 0)
                    {
                        // Level 0 entries start selected with an empty UrlDownload; the file link
                        // only comes from the level 1 detail page.
                        listDownloadDetails.Add(
                            new DownloadDetail
                                 {
                                     CurrentUrl = currentUrl,
                                     Title = title,
                                     UrlDetail = suburls[0],
                                     UrlDownload = "",
                                     Size = 0f,
                                     Crawl = false,
                                     SelectedDownload = true,
                                 });
                    }
                }

                return listDownloadDetails;
            }


            if (level == 1)
            {
                // Only a ul whose style attribute matches this exact string is found, so any
                // change in its spacing or order yields no file entries.
                List<string> filedetails = TextUtil.GetTagContentFromStart(pageData,
                    "<ul style=\"list-style-type:square; padding: 5px; margin-left: 25px\">",
                    "</ul>");
                foreach (string filedetail in filedetails)
                {
                    List<string> detailfiles = TextUtil.GetTagWithAttribute(filedetail, "a href=\"");
                    foreach (string detailfile in detailfiles)
                    {
                        // The title is the link's markup with its HTML tags removed.
                        string title = TextUtil.StripHtml(detailfile);
                        List<string> suburls = TextUtil.GetAttributeContentWithAttribute(detailfile, "href=\"", "\"");

                        // Both UrlDetail and UrlDownload are set to the same href, and these file
                        // entries start unselected, unlike the level 0 entries. The detail page gives
                        // no size, so every file entry is recorded with size 0.
                        listDownloadDetails.Add(
                            new DownloadDetail
                                 {
                                     CurrentUrl = currentUrl,
                                     Title = title,
                                     UrlDetail = suburls[0],
                                     UrlDownload = suburls[0],
                                     Size = 0f,
                                     Crawl = false,
                                     SelectedDownload = false,
                                     Directory = "",
                                 });
                        // The break keeps only the first link of each matched list, so each list
                        // adds at most one entry.
                        break;
                    }
                }

                return listDownloadDetails;
            }

            // Any level other than 0 or 1 yields an empty list.
            return listDownloadDetails;
        }

        /// <summary>
        /// Takes the third non-empty path segment, so "/a/b/c/d" gives "c". The input needs at
        /// least three segments.
        /// </summary>
        public String GetTitle(String urldetail)
        {
            var segments = urldetail.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return segments[2];
        }

        public override String GetLoginPostString(String pageData, params String[] strings)
        {
            // The first two strings are placed as username and password in a form-style post body.
            return String.Format("username={0}&password={1}", strings[0], strings[1]);
        }

        /// <summary>
        /// An empty URL here and in GetLoginPostUrl goes with the constructor's flags that no login
        /// is needed.
        /// </summary>
        public override String GetLoginUrl()
        {
            return "";
        }

        public override String GetLoginPostUrl()
        {
            return "";
        }

        public override String GetSuccessLoginChecker(String username)
        {
            // After a login, this text with the username inside bold tags is what marks success on
            // the page.
            return "Welcome, <b>" + username + "</b>";
        }

        /// <summary>
        /// At level 1 the site root is put in front of the relative href; level 2 links are already
        /// full and are returned as they are. Other levels give an empty string.
        /// </summary>
        public override string GetAbsoluteUrl(int level, string suburl, DownloadDetail detail)
        {
            if (level == 1)
            {
                return "http://www.realitylapse.com" + suburl;
            }

            if (level == 2)
            {
                return suburl; 
            }

            return String.Empty;
        }

        /// <summary>
        /// Only level 0 nodes are relabelled and recoloured; nodes at other levels keep their text.
        /// </summary>
        public override void FormatTreeNode(
            Int32 level, DownloadDetail parent, DownloadDetail current, Object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;

                if (level == 0)
                {
                    // With Size 0, Title "Show" and UrlDetail "/x" the label reads "(0 MB) Show
                    // (/x)".
                    node.Text = "(" + current.Size.ToString() + " MB) "
                                + current.Title + " (" + current.UrlDetail + ")";

                    if (current.SelectedDownload)
                        FormatSelected(node);
                    else
                        FormatUnSelected(node);
                }
            }
        }

        /// <summary>
        /// Objects that are not a TreeNode are ignored here and in FormatUnSelected.
        /// </summary>
        public override void FormatSelected(Object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;
                node.ForeColor = Color.Red;
            }
        }

        public override void FormatUnSelected(Object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;
                node.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// A null user goes with crawling that needs no login.
        /// </summary>
        public override LoginDetail GetUserForCrawl(Dictionary<String, LoginDetail> listUsers, Int32 level)
        {
            return null;
        }

        public override LoginDetail GetUserForDownload(Dictionary<String, LoginDetail> listUsers)
        {
            return null;
        }

        /// <summary>
        /// Returns true for any entry, whatever its SelectedDownload value.
        /// </summary>
        public override bool IsDefaultSelect(DownloadDetail dt)
        {
            return true;
        }

        /// <summary>
        /// Reads a leading bracketed tag, such as "HD" from "(HD) x.mkv". A name that starts with
        /// no bracket gives an empty string.
        /// </summary>
        public override String GetSubtitle(String filename)
        {
            String requiredSeparatorBegin = String.Empty;
            String requiredSeparatorEnd = String.Empty;

            if (filename.StartsWith("["))
            {
                requiredSeparatorBegin = "[";
                requiredSeparatorEnd = "]";
            }
            else if (filename.StartsWith("("))
            {
                requiredSeparatorBegin = "(";
                requiredSeparatorEnd = ")";
            }

            // Both separators are set together, so this check only fails when the name starts with
            // neither "[" nor "(".
            if (String.IsNullOrEmpty(requiredSeparatorBegin) ||
                    String.IsNullOrEmpty(requiredSeparatorEnd))
                return String.Empty;

            // IndexOf finds the first closing bracket, so "[a]b]" gives "a".
            Int32 endIndex = filename.IndexOf(requiredSeparatorEnd);
            if (endIndex == -1)
                return String.Empty;

            // Skips the opening bracket and stops before the first closing one, so "[Sub] a.mkv"
            // gives endIndex 4 and Substring(1, 3) returns "Sub"; "[]x" returns an empty string.
            return filename.Substring(1, endIndex - 1);
        }

        /// <summary>
        /// Links are passed through unchanged.
        /// </summary>
        public override string ResolveEncryptedLink(string url)
        {
            return url;
        }
    }
}
