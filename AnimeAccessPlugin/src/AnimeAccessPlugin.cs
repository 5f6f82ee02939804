/*
 * Crawls a file site in three page levels and turns each parsed page into DownloadDetail entries
 * for the host downloader. GetLevel parses each level: level 0 gives streaming links, level 1
 * gives a subfolder listing with sizes, and level 2 gives the final file link. GetAbsoluteUrl
 * turns the relative links it finds into fetchable URLs. The login members supply the form URL,
 * the form body and a welcome marker. GetUserForCrawl and GetUserForDownload return the first
 * account whose LastActivity is more than 15 minutes old, and GetLevel pushes that time forward
 * through lastActivity when the site refuses a download.
 */
using System;
using System.Collections.Generic;
using FileListDownloader.Library;
using System.Web;
using System.Windows.Forms;

namespace AnimeAccessPlugin
{
    public class AnimeAccessPlugin : BasePlugin
    {
        public AnimeAccessPlugin()
        {
            PluginName = "http://www.Anime-access.com Plugin (Free Users)";
            // Level 2 is where GetLevel fills UrlDownload, matching this setting.
            DownloadLinkLevel = 2;
            CrawlLevelNeedLogin = true;
            DownloadLevelNeedLogin = true;
            OverrideMaxParallel = 0;
            Proxy = ProxyMode.FireAndForget;
            ReplaceFilename = false;
        }

        /// <summary>
        /// The out values default to no wait (DateTime.MinValue), an empty reason and state 0. Only
        /// the refusal branches of level 2 change them.
        /// </summary>
        public override List<DownloadDetail> GetLevel(string currentUrl, DownloadDetail parent, string pageData, int level, out DateTime lastActivity, out String reason, out Int32 state)
        {
            lastActivity = DateTime.MinValue;
            reason = String.Empty;
            state = 0;

            List<DownloadDetail> listResult = new List<DownloadDetail>();

            if (level == 0) //Level 0 : extract video streaming links
            {
                // Each element carrying the download-link attribute becomes one entry. Its
                // tag-stripped text is the title and its first href is the detail URL. Crawl is
                // true so the entry is expanded at level 1.
                List<String> listLink = TextUtil.GetTagWithAttributeContent(pageData, "download-link");
                
                foreach (String link in listLink)
                {
                    String title = TextUtil.StripHtml(link);
                    List<String> listUrl = TextUtil.GetAttributeContentWithAttribute(link, "href=\"", "\"");
                    // An element with no href yields no entry.
                    if (listUrl.Count > 0)
                    {
                        listResult.Add(new DownloadDetail
                        {
                            CurrentUrl = currentUrl,
                            Title = title,
                            UrlDetail = listUrl[0],
                            UrlDownload = "",
                            Size = 0,
                            Crawl = true,
                            SelectedDownload = false
                        });
                    }
                }

                return listResult;
            }
            else if (level == 1) //Level 1 : Subfolder Listing
            {
                List<String> listBlock = TextUtil.GetTagWithAttributeContent(pageData, "c_h2");

                foreach (String block in listBlock)
                {
                    List<String> listLink = TextUtil.GetTagWithAttribute(block, "a href=\"");
                    foreach (String link in listLink)
                    {
                        String title = TextUtil.StripHtml(link);
                        List<String> listUrl = TextUtil.GetAttributeContentWithAttribute(link, "href=\"", "\"");
                        // The size is searched in the whole block, not in the link, so every link
                        // in one block gets the block's first "Size: <b>… MB</b>" value.
                        List<String> listSize = TextUtil.GetTagContentFromStart(block, "Size: <b>", " MB</b>");
                        String size = "";
                        if (listSize.Count > 0)
                            size = listSize[0];

                        // Links ending in /comment point at comment pages, not files, so they are
                        // skipped.
                        if (listUrl.Count > 0 && !listUrl[0].EndsWith("/comment"))
                        {
                            listResult.Add(new DownloadDetail
                            {
                                CurrentUrl = currentUrl,
                                Title = title,
                                UrlDetail = listUrl[0],
                                UrlDownload = "",
                                Size = GeneralLib.GetFloatFromObject(size),
                                Crawl = false,
                                SelectedDownload = false
                            });
                        }
                    }
                }

                // The list is sorted with DownloadDetail's own ordering before preselection, so
                // which entry gets picked depends on that order.
                listResult.Sort();
                foreach (DownloadDetail dt in listResult)
                {
                    if (IsDefaultSelect(dt))
                    {
                        dt.SelectedDownload = true;
                        // Stopping at the first match means at most one entry per listing starts
                        // out selected.
                        break;
                    }
                }
            }
            else if (level == 2) //Level 2 : Download Link Listing
            {
                // Level 2 takes the title and folder from the parent, so without a parent it
                // returns nothing.
                if (parent == null)
                    return listResult;

                List<String> listLink = TextUtil.GetTagWithAttribute(pageData, "Download File");
                if (listLink.Count > 0)
                {
                    // The size is the text between "(" and " MB)". If none is found it stays empty
                    // and is passed as is to GetFloatFromObject.
                    List<String> listSize = TextUtil.GetTagContentFromEnd(pageData, "(", " MB)");
                    String size = string.Empty;
                    if(listSize.Count>0)
                        size = listSize[0];

                    List<String> listUrl = TextUtil.GetAttributeContentWithAttribute(listLink[0], "href=\"", "\"");
                    if (listUrl.Count > 0)
                    {
                        // The file link serves as both detail and download URL. Directory is the
                        // last path segment of the parent's detail URL, for example X2030E06.
                        listResult.Add(new DownloadDetail
                        {
                            CurrentUrl = currentUrl,
                            Title = parent.Title,
                            UrlDetail = listUrl[0],
                            Size = GeneralLib.GetFloatFromObject(size),
                            UrlDownload = listUrl[0],
                            Crawl = false,
                            SelectedDownload = false,
                            Directory = GetTitle(parent.UrlDetail)
                        });
                        
                        return listResult;
                    }
                }
                else
                {
                    // With no "Download File" link the page is a refusal. The checks run in order
                    // and the first match sets the reason. A daily limit or an active download
                    // sets lastActivity to now, which keeps that account out of GetUserForDownload
                    // for the next 15 minutes.
                    if (pageData.IndexOf("You have reached your daily download limit of") >= 0)
                    {
                        lastActivity = DateTime.Now;
                        reason = "You have reached your daily download limit";
                    }
                    else if (pageData.IndexOf("You are currently downloading a file") >= 0)
                    {
                        lastActivity = DateTime.Now;
                        reason = "You are currently downloading a file";
                    }
                    else if (pageData.IndexOf("<title>Login | Anime-Access.com</title>") >= 0)
                    {
                        // State 1 asks the caller to log in again. lastActivity stays at MinValue,
                        // so the account is not held back by the 15-minute rule.
                        reason = "Relogin Needed";
                        state = 1;
                    }
                    else
                    {
                        List<string> sourcediv = TextUtil.GetTagWithAttributeContent(pageData, "background: url(/img/delete.png)");
                        if (sourcediv.Count > 0)
                        {
                            // The remaining wait is read from the first span before " minutes"
                            // inside the block styled with the delete.png background.
                            List<String> listMinute = TextUtil.GetTagContentFromStart(sourcediv[0], "<span style=\"font-size: 18px\">", "</span> minutes");
                            string minuteleft = string.Empty;
                            if (listMinute.Count > 0)
                                minuteleft = listMinute[0];
                            reason = "Please wait for " + minuteleft + " minutes before you can download";
                            // If no minute count is found, only the reason is set and lastActivity
                            // stays at MinValue.
                            if (!string.IsNullOrEmpty(minuteleft))
                            {
                                int mn = GeneralLib.GetInt32FromObject(minuteleft);
                                // lastActivity is backdated so that the 15-minute idle rule lines
                                // up with the site's wait. For example, mn = 5 gives
                                // AddMinutes(-11), so the time sits 11 minutes in the past and the
                                // account becomes eligible again after a little over 4 more
                                // minutes.
                                lastActivity = DateTime.Now.AddMinutes(-1 * (15 - mn + 1));
                            }
                        }
                        else
                        {
                            // An unrecognised page leaves lastActivity at MinValue, so the account
                            // stays eligible.
                            reason = "Unknown reason";
                        }
                    }
                }
            }

            return listResult;
        }

        public String GetTitle(String urldetail)
        {
            //http://www.anime-access.com/view/X2030E06 or /download/3/X2030E06: the id is the last segment
            String[] token =urldetail.Split(new Char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // Empty entries are removed, so a trailing slash still yields the id rather than an
            // empty string.
            return token[token.Length - 1];
        }

        /// <summary>
        /// The post string is built only from the two credentials, and the page data is not used.
        /// </summary>
        public override string GetLoginPostString(string pageData, params string[] strings)
        {
            // The values are URL-encoded for the form body. The first argument is the user name and
            // the second is the password.
            return String.Format("username={0}&password={1}", HttpUtility.UrlEncode(strings[0]), HttpUtility.UrlEncode(strings[1]));
        }

        public override string GetLoginUrl()
        {
            return "http://www.anime-access.com/login";
        }

        public override string GetLoginPostUrl()
        {
            return "http://www.anime-access.com/login";
        }

        public override string GetSuccessLoginChecker(string username)
        {
            // This is the text the page should show after login. The user name is inserted
            // unencoded, so a name with HTML-special characters would not appear in this form on
            // the page.
            return "Welcome, <b>" + username + "</b>";
        }


        /// <summary>
        /// Levels 1 and 2 receive site-relative hrefs and get the root prepended, for example
        /// "/view/X2030E06" becomes root + that path. Level 3 links are already absolute. Level 0
        /// and any other level yield an empty string.
        /// </summary>
        public override string GetAbsoluteUrl(int level, string suburl, DownloadDetail detail)
        {
            const string root = "http://www.anime-access.com";
            if (level == 1) // level 1 : subdirectory listing
            {
                return root + suburl;
            }
            else if (level == 2) //level 2 download link listing
            {
                return root + suburl;
            }
            else if (level == 3) //level 3 videostreaming
            {
                return suburl;
            }

            return String.Empty;
        }

        public override void FormatTreeNode(int level, DownloadDetail parent, DownloadDetail current, object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;
                // Nodes at level 2 or above keep whatever text the host gave them.
                if (level == 0) //level 0 : streaming link
                {
                    node.Text = current.Title;
                }
                else if (level == 1) //level 1 : subfolder listing
                {
                    // For example, Size 350, Title "Show 01" and UrlDetail "/view/X" give "(350
                    // MB) Show 01 (/view/X)". The colour then reflects the preselection made in
                    // GetLevel.
                    node.Text = "(" + current.Size + " MB) " + current.Title + " (" + current.UrlDetail + ")";
                    if (current.SelectedDownload)
                        FormatSelected(node);
                    else
                        FormatUnSelected(node);
                }
            }

        }

        public override void FormatSelected(object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;
                // Red marks an entry selected for download.
                node.ForeColor = System.Drawing.Color.Red;
            }
        }

        public override void FormatUnSelected(object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;
                // Black marks an entry that is not selected.
                node.ForeColor = System.Drawing.Color.Black;
            }
        }

        public override LoginDetail GetUserForCrawl(Dictionary<string, LoginDetail> listUsers, int level)
        {
            // Levels 0 and 1 use the same rule: the first account idle for more than 15 minutes,
            // or null if none. Every other level returns null.
            if (level == 0) //level 0 : video streaming listing
            {
                foreach (LoginDetail dt in listUsers.Values)
                {
                    if ((DateTime.Now - dt.LastActivity).TotalMinutes > 15)
                        return dt;
                }
                return null;
            }
            else if (level == 1)
            {
                foreach (LoginDetail dt in listUsers.Values)
                {
                    if ((DateTime.Now - dt.LastActivity).TotalMinutes > 15)
                        return dt;
                }
                return null;
            }
            return null;
        }

        public override LoginDetail GetUserForDownload(Dictionary<string, LoginDetail> listUsers)
        {
            // The same 15-minute rule as crawling applies, compared against LastActivity, which
            // GetLevel backdates or sets to now.
            foreach (LoginDetail dt in listUsers.Values)
            {
                if ((DateTime.Now - dt.LastActivity).TotalMinutes > 15)
                    return dt;
            }
            return null;
        }

        public override Boolean IsDefaultSelect(DownloadDetail dt)
        {
            // The checks are case-insensitive. " Raw " needs a space on both sides, so "Rawhide"
            // passes. "[Group] Show [Raw]" is rejected through "[Raw", and a 600 MB file is
            // rejected by size even without a raw tag.
            if (dt.Title.IndexOf(" Raw ", StringComparison.CurrentCultureIgnoreCase)==-1 &&
                dt.Title.IndexOf("Raw]", StringComparison.CurrentCultureIgnoreCase) == -1 &&
                dt.Title.IndexOf("[Raw", StringComparison.CurrentCultureIgnoreCase) == -1 &&
                dt.Size < 500)
                return true;
            return false;
        }

        public override string GetSubtitle(string filename)
        {
            String requiredSeparatorBegin = String.Empty;
            String requiredSeparatorEnd = String.Empty;
            
            // Only a name whose very first character is "[" or "(" has a subtitle tag. Any other
            // name returns empty.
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

            if (String.IsNullOrEmpty(requiredSeparatorBegin) || String.IsNullOrEmpty(requiredSeparatorEnd))
                return String.Empty;

            // The first closing bracket anywhere in the name ends the tag. If it is missing the
            // result is empty.
            int endIndex = filename.IndexOf(requiredSeparatorEnd);
            if (endIndex == -1)
                return string.Empty;

            // The tag starts at index 1 because the opening bracket is always at index 0. For
            // example, "[Group] Show 01.mkv" has endIndex 6, so Substring(1, 5) gives "Group".
            return filename.Substring(1, endIndex - 1);
        }

        /// <summary>
        /// The URL is returned unchanged, so no resolving step happens for this site.
        /// </summary>
        public override string ResolveEncryptedLink(string url)
        {
            // no encrypted link
            return url;
        }
    }
}
