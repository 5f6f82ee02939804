/*
 * Carries one crawled or downloadable item: its title, the page it was found on, its detail and
 * download URLs, its size, its target directory, and its crawl and selection flags. It is marked
 * serializable, and both the comparer and the comparable interface order items by Size, largest
 * first.
 */
using System;
using System.Collections.Generic;

namespace FileListDownloader.Library
{
    [Serializable]
    public class DownloadDetail : IComparer<DownloadDetail>, IComparable<DownloadDetail>
    {
        private string title;
        private string currentUrl;
        private string urlDetail;
        private string urlDownload;
        private bool crawl;
        private float size;
        private bool selectedDownload;
        private string dir;

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string CurrentUrl
        {
            get { return currentUrl; }
            set { currentUrl = value; }
        }

        public string UrlDetail
        {
            get { return urlDetail; }
            set { urlDetail = value; }
        }

        public string UrlDownload
        {
            get { return urlDownload; }
            set { urlDownload = value; }
        }

        public bool Crawl
        {
            get { return crawl; }
            set { crawl = value; }
        }

        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        public bool SelectedDownload
        {
            get { return selectedDownload; }
            set { selectedDownload = value; }
        }

        public string Directory
        {
            get { return dir; }
            set { dir = value; }
        }

        #region IComparer<DownloadDetail> Members

        /// <summary>
        /// Sorting with this comparer puts bigger items first, so sizes 1, 5 and 3 sort to 5, 3, 1.
        /// The instance it is called on plays no part, and x and y must be non-null. A NaN size
        /// compares as equal to everything, because both tests are false.
        /// </summary>
        public int Compare(DownloadDetail x, DownloadDetail y)
        {
            if (x.Size > y.Size)
                return -1;

            if (x.Size < y.Size)
                return 1;

            return 0;
        }

        #endregion

        #region IComparable<DownloadDetail> Members

        /// <summary>
        /// Gives the same descending order as Compare with this item on the left, so List.Sort()
        /// without a comparer also puts the largest item first.
        /// </summary>
        public int CompareTo(DownloadDetail other)
        {
            if (Size > other.Size)
                return -1;

            if (Size < other.Size)
                return 1;

            return 0;
        }

        #endregion
    }
}
