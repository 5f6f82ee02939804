/*
 * Turns a listing page into download entries and styles the tree nodes that show them. GetLevel
 * parses only the top level: each link box yields one entry per url, titled by the box heading and
 * sized from the matching size text, and one entry per non-empty box is pre-selected.
 * FormatTreeNode then labels those entries and colours them through FormatSelected and
 * FormatUnSelected, red for selected and black otherwise. No login is used, so the login and user
 * hooks return empty strings or null, and urls pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FileListDownloader.Library;

namespace HsbSitez {
    public class HsbSitez : BasePlugin {
        public HsbSitez() : base() {
            PluginName = "http://www.HsbSitez.com Plugin (No User Registration)";
            DownloadLinkLevel = 1;
            CrawlLevelNeedLogin = false;
            DownloadLevelNeedLogin = false;
            OverrideMaxParallel = 0;
            Proxy = ProxyMode.IEProxy;
            ReplaceFilename = false;
        }

        /// <summary>
        /// The out values are always MinValue, empty and 0. At any level other than 0 the result is
        /// an empty list, so no deeper level produces entries.
        /// </summary>
        public override List<DownloadDetail> GetLevel(string currentUrl, DownloadDetail parent, string pageData, int level,
            out DateTime lastActivity, out string reason, out int state) {
            lastActivity = DateTime.MinValue;
            reason = string.Empty;
            state = 0;

            List<DownloadDetail> list = new List<DownloadDetail>();

            if (level == 0) {
                // Each string is the content of a tag carrying the fc_links attribute, and each
                // one is handled as a separate group of entries.
                List<string> boxdatas = TextUtil.GetTagWithAttributeContent(pageData, "fc_links");
                foreach (string boxdata in boxdatas) {
                    List<string> titles = TextUtil.GetAttributeContentWithAttribute(boxdata, "<h3>", "</h3>");
                    string title = string.Empty;
                    // A box without an h3 heading keeps an empty title for all its entries.
                    if (titles.Count > 0) title = titles[0];

                    // The start markers must match the page text exactly, including the tab and
                    // &nbsp; runs, or nothing is found. The size marker ends before " M.B.", so
                    // the captured text is a bare number of megabytes.
                    List<string> urls = TextUtil.GetAttributeContentWithAttribute(boxdata, "<b>Original Url: </b> \t&nbsp; ", "<BR>");
                    List<string> sizes = TextUtil.GetAttributeContentWithAttribute(boxdata, "<b>Filesize: </b>  \t&nbsp; &nbsp; &nbsp;  &nbsp;  &nbsp;", " M.B.<BR>");

                    int index = 0;
                    List<DownloadDetail> partlist = new List<DownloadDetail>();

                    foreach (string url in urls) {
                        // Sizes are paired with urls by position. A url past the last size match
                        // gets size 0.
                        float size = index < sizes.Count ? GeneralLib.GetFloatFromObject(sizes[index]) : 0;
                        partlist.Add(new DownloadDetail {
                            CurrentUrl = currentUrl,
                            Title = title,
                            UrlDetail = url,
                            UrlDownload = url,
                            Size = size,
                            Crawl = false,
                            SelectedDownload = false
                        });
                        index++;
                    }

                    // Ordering comes from DownloadDetail's own comparison. Whichever entry sorts
                    // first in the box is the one pre-selected, so each non-empty box has exactly
                    // one selected entry.
                    partlist.Sort();
                    if (partlist.Count > 0) partlist[0].SelectedDownload = true;

                    // Entries of all boxes are appended in page order, and a box with no url match
                    // adds nothing.
                    list.AddRange(partlist);
                }

                return list;
            } else
                return list;
        }

        public override string GetLoginPostString(string pageData, params string[] strings) {
            return string.Empty;
        }

        public override string GetLoginUrl() {
            return string.Empty;
        }

        public override string GetLoginPostUrl() {
            return string.Empty;
        }

        public override string GetSuccessLoginChecker(string username) {
            return string.Empty;
        }

        /// <summary>
        /// The suburl is returned unchanged, so a relative url is not joined to any base.
        /// </summary>
        public override string GetAbsoluteUrl(int level, string suburl, DownloadDetail detail) {
            return suburl;
        }

        public override void FormatTreeNode(int level, DownloadDetail parent, DownloadDetail current, object tn) {
            if (tn is TreeNode) {
                TreeNode node = (TreeNode)tn;

                // Only level 0 nodes are relabelled: title Pack, size 12.5 and url u give "Pack
                // (12.5) u". Nodes at other levels and objects that are not a TreeNode are left
                // untouched.
                if (level == 0) {
                    node.Text = current.Title + " (" + current.Size + ") " + current.UrlDetail;
                    if (current.SelectedDownload) FormatSelected(node);
                    else FormatUnSelected(node);
                }
            }
        }

        public override void FormatSelected(object tn) {
            if (tn is TreeNode) {
                TreeNode node = (TreeNode)tn;
                node.ForeColor = System.Drawing.Color.Red;
            }
        }

        public override void FormatUnSelected(object tn) {
            if (tn is TreeNode) {
                TreeNode node = (TreeNode)tn;
                node.ForeColor = System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// No user is needed for crawling, so this lookup returns null.
        /// </summary>
        public override LoginDetail GetUserForCrawl(Dictionary<string, LoginDetail> listUsers, int level) {
            return null;
        }

        /// <summary>
        /// No user is needed for downloading either, so this lookup also returns null.
        /// </summary>
        public override LoginDetail GetUserForDownload(Dictionary<string, LoginDetail> listUsers) {
            return null;
        }

        /// <summary>
        /// Every entry is reported as default-selected, regardless of the SelectedDownload flag set
        /// in GetLevel.
        /// </summary>
        public override bool IsDefaultSelect(DownloadDetail dt) {
            return true;
        }

        public override string GetSubtitle(string filename) {
            return string.Empty;
        }

        /// <summary>
        /// Links are not transformed, and the url is returned as given.
        /// </summary>
        public override string ResolveEncryptedLink(string url) {
            return url;
        }
    }
}
