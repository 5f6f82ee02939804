/*
 * Holds one account's credentials together with its login session state. That state covers the
 * cookie container for the session, the time of last activity, whether login succeeded, a failure
 * count, and the last page and reason kept for debugging. It has no behaviour of its own, and
 * every field keeps its default (null, DateTime.MinValue, false or 0) until a caller sets it.
 */
using System;

using System.Net;

namespace FileListDownloader.Library
{
    public class LoginDetail
    {
        private string username;
        private string password;
        private CookieContainer cookieContainer;
        private DateTime lastActivity;
        private bool successLogin;
        private string pageDataDebug;
        private string reasonDebug;
        private int loginFailed;

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Null until assigned, so a container has to be created and set before it can hold
        /// cookies.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get { return cookieContainer; }
            set { cookieContainer = value; }
        }

        public DateTime LastActivity
        {
            get { return lastActivity; }
            set { lastActivity = value; }
        }

        public bool SuccessLogin
        {
            get { return successLogin; }
            set { successLogin = value; }
        }

        public string PageDataDebug
        {
            get { return pageDataDebug; }
            set { pageDataDebug = value; }
        }

        public string ReasonDebug
        {
            get { return reasonDebug; }
            set { reasonDebug = value; }
        }

        /// <summary>
        /// A plain counter; nothing in this class increments or resets it.
        /// </summary>
        public int LoginFailed
        {
            get { return loginFailed; }
            set { loginFailed = value; }
        }
    }
}
