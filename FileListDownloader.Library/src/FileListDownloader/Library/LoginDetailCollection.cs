/*
 * Keeps logins keyed by username, lets a BasePlugin choose the user for crawling or downloading,
 * and gives index access in the dictionary's key order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net;

namespace FileListDownloader.Library
{
    public class LoginDetailCollection
    {
        /// <summary>
        /// Keeps the caller's dictionary itself, not a copy, so changes made through either
        /// reference show in both.
        /// </summary>
        public LoginDetailCollection(Dictionary<string, LoginDetail> logins)
        {
            _LoginCollection = logins;
        }
        #region utility
        protected Dictionary<string, LoginDetail> _LoginCollection = new Dictionary<string, LoginDetail>();

        public LoginDetail GetUserForCrawl(BasePlugin plugin, int level)
        {
            return plugin.GetUserForCrawl(_LoginCollection, level);
        }

        /// <summary>
        /// Returns null when the plugin chooses no user.
        /// </summary>
        public CookieContainer GetUserCookieForCrawl(BasePlugin plugin, int level)
        {
            LoginDetail user = plugin.GetUserForCrawl(_LoginCollection, level);
            if (user != null)
                return user.CookieContainer;
            else
                return null;
        }
        public LoginDetail GetUserForDownload(BasePlugin plugin)
        {
            return plugin.GetUserForDownload(_LoginCollection);
        }

        public int Count
        {
            get
            {
                return _LoginCollection.Count;
            }
        }

        /// <summary>
        /// An out-of-range index returns null. Each lookup walks the keys, so looping over every
        /// entry costs quadratic time.
        /// </summary>
        public LoginDetail this[int index]
        {
            get
            {
                if (index >= 0 && index < _LoginCollection.Count)
                    return _LoginCollection[_LoginCollection.KeyByIndex(index)];
                else
                    return null;
            }
        }

        /// <summary>
        /// Unlike the indexer, an out-of-range index makes KeyByIndex throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Remove(int index)
        {
            string key = _LoginCollection.KeyByIndex(index);
            _LoginCollection.Remove(key);
        }
        /// <summary>
        /// The key must equal det.Username; a name that is not present is ignored.
        /// </summary>
        public void Remove(LoginDetail det)
        {
            if (_LoginCollection.ContainsKey(det.Username))
                _LoginCollection.Remove(det.Username);
        }
        #endregion
    }
}
