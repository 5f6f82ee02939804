using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

namespace FileListDownloader.Library
{
    /// <summary>
    /// Serializable covers the download settings and state flags; the worker and event subscribers
    /// are excluded, so a deserialized client has no listeners and must be re-subscribed before
    /// Start.
    /// </summary>
    [Serializable]
    public class DownloadClient
    {
        #region 事件委托

        [field: NonSerialized]
        public event EventHandler<DownloadStatusEventArgs> Complete;
        private void OnComplete()
        {
            // The handler is copied before the flag is set so subscribers that read IsCompleted
            // inside the callback already see true.
            var handler = Complete;
            IsCompleted = true;
            if (null != handler) handler(this, new DownloadStatusEventArgs(this));
        }

        [field: NonSerialized]
        public event EventHandler<DownloadStatusEventArgs> Cancelled;
        private void OnCancelled()
        {
            var handler = Cancelled;
            IsCancelled = true;
            if (null != handler) handler(this, new DownloadStatusEventArgs(this));
        }

        [field: NonSerialized]
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        private void OnProgressChanged(int progress, DownloadDetail detail)
        {
            var handler = ProgressChanged;
            if (null != handler) handler(this, new ProgressChangedEventArgs(progress, detail));
        }

        [field: NonSerialized]
        public event EventHandler<DownloadStatusEventArgs> Error;
        private void OnError()
        {
            var handler = Error;
            IsError = true;
            if (null != handler) handler(this, new DownloadStatusEventArgs(this));
        }

        #endregion

        #region 属性
        /// <summary>
        /// 相关下载详细信息
        /// </summary>
        public DownloadDetail ParentDetail { get; set; }
        /// <summary>
        /// 相关下载详细信息
        /// </summary>
        public DownloadDetail DLDetail { get; set; }

        /// <summary>
        /// ListView相关属性列表
        /// </summary>
        public List<string> ListViewItems { get; set; }

        /// <summary>
        /// COOKIES
        /// </summary>
        public CookieContainer Cookie { get; set; }
        /// <summary>
        /// 下载的文件URL
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 文件存储路径
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// 来源URL
        /// </summary>
        public string RefererUrl { get; set; }
        /// <summary>
        /// 文件读取起点
        /// </summary>
        public int StartPoint { get; set; }
        /// <summary>
        /// 此任务是否正在进行
        /// </summary>
        public bool IsStarting { get; set; }
        /// <summary>
        /// 此任务是否完成
        /// </summary>
        public bool IsCompleted { get; set; }
        /// <summary>
        /// 此任务是否取消
        /// </summary>
        public bool IsCancelled { get; set; }
        /// <summary>
        /// 是否出错
        /// </summary>
        public bool IsError { get; set; }   
        /// <summary>
        /// 代理
        /// </summary>
        public IWebProxy Proxy { get; set; }
        /// <summary>
        /// 目录
        /// </summary>
        public string Directory { get; set; }
        /// <summary>
        /// 替换文件名
        /// </summary>
        public bool ReplaceFilename { get; set; }
        /// <summary>
        /// ListView属性
        /// </summary>
        public ListViewItem ListViewItem { get; set; }

        #endregion 属性

        #region 字段
        [NonSerialized]
        private BackgroundWorker _backgroundWorker = null;

        #endregion 字段

        #region 构造方法

        /// <summary>
        /// 下载类构造方法
        /// </summary>
        /// <param name="url">下载的文件URL</param>
        /// <param name="path">文件存储路径</param>
        /// <param name="startPoint">下载起点</param>
        /// <param name="refererUrl">Refer页面URL</param>
        public DownloadClient(DownloadDetail parentdetail, DownloadDetail dldetail, CookieContainer cookie, string url, string path, 
            int startPoint, string refererUrl)
        {
            ParentDetail = parentdetail;
            DLDetail = dldetail;
            Cookie = cookie;
            Url = url;
            RefererUrl = refererUrl;
            Path = path;
            StartPoint = startPoint;
            IsStarting = false;
            IsCompleted = false;
            IsCancelled = false;   
            ListViewItems = new List<string>();
        }

        #endregion 构造方法

        #region 公共方法

        /// <summary>
        /// 开始下载
        /// </summary>
        public void Start()
        {
            // A client runs only once; IsStarting is never reset, so a later Start does nothing.
            if (!IsStarting)
            {
                List<object> args = new List<object>();
                args.Add(Cookie);
                args.Add(Url);
                args.Add(Path);
                args.Add(StartPoint);
                args.Add(RefererUrl);
                args.Add(Proxy);
                args.Add(Directory);
                args.Add(ReplaceFilename);

                _backgroundWorker = CreateWorker();
                _backgroundWorker.RunWorkerAsync(args);
                IsStarting = true;
            }
        }

        /// <summary>
        /// 取消下载
        /// </summary>
        public void Cancel()
        {
            // Before Start there is no worker, so the client is marked and reported cancelled at
            // once; otherwise cancellation takes effect after the current chunk is written.
            if (null == _backgroundWorker)
                OnCancelled();
            else
                _backgroundWorker.CancelAsync();
        }

        #endregion 公共方法

        #region  事件消息

        /// <summary>
        /// 具体下载过程 由后台线程方法调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private  void DoWork(object sender, DoWorkEventArgs e)
        {
           
            // Arguments are read by position: 0 cookies, 1 url, 2 path, 3 start offset, 4 referer,
            // 5 proxy, 6 directory, 7 replace-filename flag; Start must add them in exactly this
            // order.
            List<object> args = e.Argument as List<object>;
            HttpWebRequest httpRequest = null;
            HttpWebResponse httpResponse = null;
            Stream httpStream = null;
            Stream stream = null;

            // This is process-wide and raises the per-host connection limit for every request in
            // the application, not only this download.
            ServicePointManager.DefaultConnectionLimit = 200;  
            try
            {
               
                httpRequest = WebRequest.Create(args[1].ToString()) as HttpWebRequest;
                // A server that sends no response within 100 seconds fails the download.
                httpRequest.Timeout = 100000;
                httpRequest.ContentType = "Application";
                httpRequest.CookieContainer = (CookieContainer)args[0];
                // A nonzero offset asks for bytes from that position on, so ContentLength below is
                // only the remaining part of the file.
                httpRequest.AddRange((int)args[3]);
                httpRequest.Credentials = CredentialCache.DefaultCredentials;

                //判断是否设置了来源URL
                if (null != args[4]) httpRequest.Referer = args[4].ToString();

                //使用代理
                if (null != args[5] && args[5] is IWebProxy)
                    httpRequest.Proxy = args[5] as IWebProxy;
                else
                    httpRequest.Proxy = null;

                //发出Web请求
                httpResponse = httpRequest.GetResponse() as HttpWebResponse;

                //文件的总长度
                long totalLength = httpResponse.ContentLength;

                //获取网络页面数据流
                httpStream = httpResponse.GetResponseStream();
                
                //实例化文件流        
                string path = args[2].ToString();
                // When the flag is set, the given path's file name is replaced with the one from the
                // final response URI, after any redirects, in the same folder; an empty name keeps
                // the given path.
                if ((bool)args[7] && !string.IsNullOrEmpty(httpResponse.ResponseUri.ToString()))
                {
                    string name = System.IO.Path.GetFileName(httpResponse.ResponseUri.ToString());
                    if (!string.IsNullOrEmpty(name))
                        path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), name);
                }

                //目录
                if (!string.IsNullOrEmpty((string)args[6]))
                {
                    // The directory is created when missing, and a bare file name is put in it; a
                    // path with a folder of its own is kept as it is.
                    if (!System.IO.Directory.Exists(args[6].ToString()))
                    {
                        System.IO.Directory.CreateDirectory(args[6].ToString());
                    }
                    if (string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(path)))
                        path = System.IO.Path.Combine(args[6].ToString(), path);
                }

                // An offset of 0 truncates any existing file; any other offset appends, so the
                // existing file length is expected to match the offset.
                if ((int)args[3] == 0)
                    stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                else
                    stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.None);

                //从web请求读取的实际字节数
                int realLength =0;
                // Read buffer of 409,600 bytes (4 × 102,400).
                byte[] buffer = new byte[102400*4]; 


               // Progress divides the file length on disk by the whole file's length, the start
               // offset plus the remaining length from the response. A server sending no length
               // gives -1, producing wrong values.
               while ((realLength = httpStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    //写入到本地文件内
                    stream.Write(buffer, 0, realLength);
                   //计算进度并更新界面
                    _backgroundWorker.ReportProgress(Convert.ToInt32(stream.Length * 100 / (totalLength + (int)args[3])));
                    //判断是否取消任务
                    if (_backgroundWorker.CancellationPending)
                    {
                        // Setting Cancel makes RunWorkerCompleted report Cancelled, which raises
                        // the Cancelled event instead of Complete.
                        e.Cancel = true;
                        break;
                    }
                }

            }
            catch (Exception ee)
            {
                // Errors are caught here, so the worker never sees them; OnError runs on the
                // background thread, and the worker then completes without raising Complete.
                Console.Write(ee.Message);
                OnError();
            }
            finally
            {
                //关闭释放资源
                // The response is closed before its stream; the local file is closed last in every
                // path, including cancellation and errors.
                if (null != httpResponse) httpResponse.Close();
                if (null != httpStream) httpStream.Close();
                if (null != stream) stream.Close();
            }
        }

        /// <summary>
        /// 后台线程进度更改事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private  void WorkerProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Progress is reported with ParentDetail, not DLDetail.
            OnProgressChanged(e.ProgressPercentage, ParentDetail);
        }

        /// <summary>
        /// 后台线程完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private  void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the UI thread that started the worker; exceptions from DoWork never reach
            // here because DoWork catches them and raises Error instead of Complete.
            if (e.Error != null)
                throw new Exception("Operation cancelled!", e.Error);
            if (e.Cancelled)
                OnCancelled();
            else if (!IsError)
                OnComplete();
        }
       
        #endregion 事件消息

        #region 私有方法

        /// <summary>
        /// Each Start gets a new worker wired to this instance's handlers.
        /// </summary>
        public BackgroundWorker CreateWorker()
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(DoWork);
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCompleted);
            return backgroundWorker;
        }   
        #endregion 私有方法
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        #region 构造方法
        public ProgressChangedEventArgs(int progress, DownloadDetail detail)
        {
            Progress = progress;
            DownloadDetail = detail;
        }
        #endregion 构造方法

        #region 属性
        /// <summary>
        /// 进度
        /// </summary>
        private int _Progress;
        public int Progress
        {
            get { return _Progress; }
            set { _Progress = value; }
        }
        /// <summary>
        /// 下载信息
        /// </summary>
        private DownloadDetail _DownloadDetail;
        public DownloadDetail DownloadDetail
        {
            get { return _DownloadDetail;}
            set { _DownloadDetail = value; }
        }
        #endregion 属性
    }

    public class DownloadStatusEventArgs : EventArgs
    {
        #region 构造方法
        public DownloadStatusEventArgs(DownloadClient client)
        {
            DownloadClient = client;
        }
        #endregion 构造方法

        #region 属性

        /// <summary>
        /// 下载对象
        /// </summary>
        private DownloadClient _DownloadClient;
        public DownloadClient DownloadClient
        {
            get { return _DownloadClient; }
            set { _DownloadClient = value; }
        }

        #endregion 属性
    }
}
