using System.Net;
using System.Windows;
using System.Windows.Forms;

namespace FileListDownloader.Library
{
    /// <summary>
    ///     代理操作方式
    /// </summary>
    public enum ProxyMode
    {
        /// <summary>
        /// 使用IE默认代理
        /// </summary>
        IEProxy,
        /// <summary>
        /// 不使用代理
        /// </summary>
        EmptyProxy,
        /// <summary>
        /// WebRequest.GetSystemWebProxy 属性
        /// </summary>
        WebRequestProxy,
        /// <summary>
        /// 使用自定义代理
        /// </summary>
        UserDefineProxy,
        /// <summary>
        /// An extra value with no documented meaning, listed after the four proxy choices.
        /// </summary>
        Null,
        /// <summary>
        /// Set by RealityLapsePlugin; nothing in the project reads it.
        /// </summary>
        All,
        /// <summary>
        /// Set by AnimeAccessPlugin; nothing in the project reads it.
        /// </summary>
        FireAndForget
    }
}
