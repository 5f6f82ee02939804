/*
 * Defines the default behaviour of a site plugin: how a page at a given level turns into
 * DownloadDetail children, how login form data and URLs are built, how tree nodes are labelled and
 * coloured, and which LoginDetail is used for crawling and downloading. The properties hold the
 * plugin's settings (login per level, proxy mode, parallel limit, file-name replacement). The
 * virtual methods return neutral results such as empty lists, unchanged URLs and the first user,
 * so a subclass overrides only the steps its site needs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using System.Drawing;

namespace FileListDownloader.Library
{
    public class BasePlugin
    {
        private string pluginName;
        private int downloadLinkLevel;
        private bool crawlLevelNeedLogin;
        private bool downloadLevelNeedLogin;
        private ProxyMode proxy;
        private int overrideMaxParallel;
        private bool replaceFilename;

        public string PluginName
        {
            get { return pluginName; }
            set { pluginName = value; }
        }

        public int DownloadLinkLevel
        {
            get { return downloadLinkLevel; }
            set { downloadLinkLevel = value; }
        }

        public bool CrawlLevelNeedLogin
        {
            get { return crawlLevelNeedLogin; }
            set { crawlLevelNeedLogin = value; }
        }

        public bool DownloadLevelNeedLogin
        {
            get { return downloadLevelNeedLogin; }
            set { downloadLevelNeedLogin = value; }
        }

        public ProxyMode Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }

        public int OverrideMaxParallel
        {
            get { return overrideMaxParallel; }
            set { overrideMaxParallel = value; }
        }

        public bool ReplaceFilename
        {
            get { return replaceFilename; }
            set { replaceFilename = value; }
        }

        /// <summary>
        /// Every plugin starts with ProxyMode.UserDefineProxy; the other settings keep their
        /// defaults of 0, false or null until set.
        /// </summary>
        public BasePlugin()
        {
            Proxy = ProxyMode.UserDefineProxy;
        }

        /// <summary>
        /// The base returns an empty list with lastActivity set to DateTime.MinValue, an empty
        /// reason and state 0, so a plugin that does not override it yields no children at any
        /// level. Every out parameter must be assigned before returning, which is why each one is
        /// set even here.
        /// </summary>
        public virtual List<DownloadDetail> GetLevel(string currentUrl, DownloadDetail parent, string pageData, int level, out DateTime lastActivity, out string reason, out int state)
        {
            lastActivity = DateTime.MinValue;
            reason = string.Empty;
            state = 0;
            return new List<DownloadDetail>();
        }

        /// <summary>
        /// Anything that formats the plugin as text shows its PluginName; an unset name gives null.
        /// </summary>
        public override string ToString()
        {
            return PluginName;
        }

        /// <summary>
        /// strings[0] and strings[1] fill the username and password fields, URL-encoded, and fewer
        /// than two values throws IndexOutOfRangeException. pageData is ignored here.
        /// </summary>
        public virtual string GetLoginPostString(string pageData, params string[] strings)
        {
            return string.Format("username={0}&password={1}", HttpUtility.UrlEncode(strings[0]), HttpUtility.UrlEncode(strings[1]));
        }

        /// <summary>
        /// In the base the login page and the post target are the same fixed address; a site whose
        /// form page and post target differ overrides the two methods separately.
        /// </summary>
        public virtual string GetLoginUrl()
        {
            return "http://www.sample.com/login";
        }

        public virtual string GetLoginPostUrl()
        {
            return "http://www.sample.com/login";
        }

        /// <summary>
        /// Returns fixed text whatever the username is.
        /// </summary>
        public virtual string GetSuccessLoginChecker(string username)
        {
            return "Welcome";
        }

        /// <summary>
        /// For every level the base returns suburl unchanged and does not read detail.
        /// </summary>
        public virtual string GetAbsoluteUrl(int level, string suburl, DownloadDetail detail)
        {
            if (level == 0)
                return suburl;

            return suburl;
        }

        /// <summary>
        /// Only TreeNode instances are changed, and any other object is ignored. A level 0 node
        /// shows Title followed by UrlDetail in parentheses, so title "Set" and detail "d1" give
        /// "Set(d1)". A level 1 node shows UrlDownload, and deeper levels keep their text. current
        /// must be non-null for levels 0 and 1.
        /// </summary>
        public virtual void FormatTreeNode(int level, DownloadDetail parent, DownloadDetail current, object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;

                if (level == 0)
                {
                    node.Text = current.Title + "(" + current.UrlDetail + ")";
                }
                else if (level == 1)
                {
                    node.Text = current.UrlDownload;
                }
            }
        }

        /// <summary>
        /// A selected node turns red and FormatUnSelected turns it back to black; objects that are
        /// not TreeNode instances are left alone.
        /// </summary>
        public virtual void FormatSelected(object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;
                node.ForeColor = Color.Red;
            }
        }

        public virtual void FormatUnSelected(object tn)
        {
            if (tn is TreeNode)
            {
                TreeNode node = (TreeNode)tn;
                node.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// The base ignores level and returns the entry whose key KeyByIndex gives for index 0. It
        /// returns null when the dictionary is empty, so callers must handle a null user.
        /// </summary>
        public virtual LoginDetail GetUserForCrawl(Dictionary<string, LoginDetail> listUsers, int level)
        {
            if (listUsers.Count > 0)
                return listUsers[listUsers.KeyByIndex(0)];

            return null;
        }

        public virtual LoginDetail GetUserForDownload(Dictionary<string, LoginDetail> listUsers)
        {
            if (listUsers.Count > 0)
                return listUsers[listUsers.KeyByIndex(0)];

            return null;
        }

        /// <summary>
        /// In the base every detail starts out selected.
        /// </summary>
        public virtual bool IsDefaultSelect(DownloadDetail dt)
        {
            return true;
        }

        public virtual string GetSubtitle(string title)
        {
            return string.Empty;
        }

        public virtual string ResolveEncryptedLink(string url)
        {
            return url;
        }
    }
}
