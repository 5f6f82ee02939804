/*
 * Sends GET and form POST requests through HttpWebRequest with a fixed iPhone user agent, default
 * credentials, optional cookies and an optional proxy taken from a comma-separated list. The
 * constructor stores the list and selects the entry at ProxyIndex, and ChangeProxy moves to the
 * next one. Every request method, on any exception, sets IsError, records the current proxy
 * address in ErrorProxy and rethrows. GetCookieContainer posts a login form into a new container,
 * whose cookies can then be passed to GetPage and PostPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Web;
using System.IO;
using System.Windows.Forms;

namespace FileListDownloader.Library
{
    public class CookieWebClient
    {
        #region construct
        public string _IphoneUserAgent = "Mozilla/5.0 (iPhone; U; CPU iPhone OS 4_1 like Mac OS X; en-us) AppleWebKit/532.9 (KHTML, like Gecko) Version/4.0.5 Mobile/8B117 Safari/6531.22.7";

        /// <summary>
        /// Set by every failed request; only the constructor and the public setter clear it, and a
        /// successful request leaves it unchanged.
        /// </summary>
        bool _isError = false;
        public bool IsError
        {
            get
            {
                return _isError;
            }
            set
            {
                _isError = value;
            }
        }
        string _ProxyList = "";
        public string ProxyList
        {
            get
            {
                return _ProxyList;
            }
            set
            {
                _ProxyList = value;
            }
        }
        public WebProxy Proxy = null;
        /// <summary>
        /// Position in ProxyList; GetProxy wraps it modulo the entry count and writes the wrapped
        /// value back.
        /// </summary>
        public int ProxyIndex = 0;
        /// <summary>
        /// Distinct Uri strings of the proxies that were in use when a request failed.
        /// </summary>
        public List<String> ErrorProxy = new List<String>();

        public CookieWebClient(string proxylist)
        {
            // Process-wide setting: POST bodies are sent at once instead of after waiting for a
            // 100-Continue reply, for every request in the application.
            System.Net.ServicePointManager.Expect100Continue = false;
            IsError = false;
            ProxyList = proxylist;
            UseProxy();
        }
        #endregion

        public void AddErrorProxy()
        {
            WebProxy errorProxy = Proxy;
            if (errorProxy == null)
                return;

            if (!ErrorProxy.Contains(errorProxy.Address.ToString()))
                ErrorProxy.Add(errorProxy.Address.ToString());
        }

        public void UseProxy()
        {
            if (!string.IsNullOrEmpty(ProxyList))
            {
                Proxy = GetProxy();
            }
        }
        /// <summary>
        /// Example: with "a,b,c" and ProxyIndex 4, the index becomes 4 % 3 = 1 and "b" is used. A
        /// single-entry list is never wrapped, and an out-of-range index then leaves proxyurl as
        /// the whole list, so that one proxy is always returned. An empty entry gives null, and a
        /// malformed one makes new Uri throw UriFormatException.
        /// </summary>
        public WebProxy GetProxy()
        {
            string proxyurl = string.Empty ;
            if (ProxyList.IndexOf(',') < 0)
                proxyurl = ProxyList;

            string[] proxyarr = ProxyList.Split(',');
            if (proxyarr == null || proxyarr.Length == 0)
                proxyurl = ProxyList;

            //to avoid index over bounded
            if (proxyarr.Length != 1)
                ProxyIndex = ProxyIndex % (proxyarr.Length);

            if (ProxyIndex >= 0 && ProxyIndex < proxyarr.Length)
                proxyurl = proxyarr[ProxyIndex];


            if (!string.IsNullOrEmpty(proxyurl))
            {
                WebProxy myProxy = new WebProxy();
                myProxy.Address = new Uri(proxyurl);
                return myProxy;
            }
            else
                return null;
        }

        /// <summary>
        /// If the next entry is empty (index 1 of "a,,b"), GetProxy returns null and the current
        /// Proxy is kept.
        /// </summary>
        public void ChangeProxy()
        {
            ProxyIndex++;
            WebProxy myproxy = GetProxy();
            if (myproxy != null)
                Proxy = myproxy;
        }

        public string GetPage(string url, CookieContainer _CookieContainer)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                if (Proxy != null)
                    request.Proxy = Proxy;
                if (_CookieContainer != null)
                    request.CookieContainer = _CookieContainer;
                request.UserAgent = _IphoneUserAgent;
                request.Credentials = CredentialCache.DefaultCredentials;

                using (WebResponse objResponse = request.GetResponse())
                {
                    Stream resStream = objResponse.GetResponseStream();
                    // The body is decoded with StreamReader's default, UTF-8 unless a byte order
                    // mark says otherwise.
                    StreamReader responseReader = new StreamReader(resStream);
                    string reply = responseReader.ReadToEnd();
                    responseReader.Close();
                    resStream.Close();
                    return reply;
                }
            }
            catch
            {
                // The bare throw keeps the original exception and stack trace for the caller.
                IsError = true;
                AddErrorProxy();
                throw;
            }
        }

        public string PostPage(string _Url, string poststring, CookieContainer _cookies)
        {
            try
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(_Url);
                if (Proxy != null)
                    objRequest.Proxy = Proxy;
                // ContentLength must be the UTF-8 byte count, not the character count, because
                // non-ASCII characters take several bytes.
                byte[] objPayload = System.Text.Encoding.UTF8.GetBytes(poststring);
                // Cookies the server sets are added to this same container, so passing it to later
                // calls keeps the session.
                objRequest.CookieContainer = _cookies;
                objRequest.UserAgent = _IphoneUserAgent;
                objRequest.Method = "POST";
                objRequest.Credentials = CredentialCache.DefaultCredentials;
                objRequest.ContentLength = objPayload.Length;
                objRequest.ContentType = "application/x-www-form-urlencoded";

                // The body must be written and its stream closed before GetResponse sends the
                // request.
                Stream postreqstream = objRequest.GetRequestStream();
                postreqstream.Write(objPayload, 0, objPayload.Length);
                postreqstream.Close();


                using (WebResponse objResponse = objRequest.GetResponse())
                {
                    Stream responseStream = objResponse.GetResponseStream();
                    StreamReader responseReader = new StreamReader(responseStream);
                    string objResult = responseReader.ReadToEnd();
                    responseReader.Close();
                    responseStream.Close();
                    return objResult;
                }
            }
            catch
            {
                IsError = true;
                AddErrorProxy();
                throw;
            }
        }

        public CookieContainer GetCookieContainer(string _UrlLogin, string poststring, out string reply)
        {
            try
            {
                HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(_UrlLogin);
                // A new container, so it holds only cookies from this login response.
                CookieContainer _cookies = new CookieContainer();
                if (Proxy != null)
                    objRequest.Proxy = Proxy;

                byte[] objPayload = System.Text.Encoding.UTF8.GetBytes(poststring);
                objRequest.CookieContainer = _cookies;
                objRequest.UserAgent = _IphoneUserAgent;
                objRequest.Method = "POST";
                objRequest.Credentials = CredentialCache.DefaultCredentials;
                objRequest.ContentLength = objPayload.Length;
                objRequest.ContentType = "application/x-www-form-urlencoded";

                Stream postRequeststream = objRequest.GetRequestStream();
                postRequeststream.Write(objPayload, 0, objPayload.Length);
                postRequeststream.Close();


                using (WebResponse objResponse = objRequest.GetResponse())
                {
                    Stream responseStream = objResponse.GetResponseStream();
                    StreamReader responseReader = new StreamReader(responseStream);
                    reply = responseReader.ReadToEnd();
                    responseReader.Close();
                    responseStream.Close();
                    return _cookies;
                }
            }
            catch
            {
                IsError = true;
                AddErrorProxy();
                throw;
            }
        }
    }
}
