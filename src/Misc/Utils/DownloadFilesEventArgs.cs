/*
 * Event payloads for FileDownloader. One carries a snapshot of the queued, finished and failed
 * counts, and the other carries the address and caller data of one finished file.
 */
using System;

namespace Quaretix.InShop.Misc.Utils
{
    public class DownloadFilesEventArgs : EventArgs
    {
        private int _cFile = 0;
        private int _cFileDownloaded = 0;
        private int _cFileDownloadedErr = 0;
        public DownloadFilesEventArgs(int cFile, int cFileDownloaded, int cFileDownloadedErr)
        {
            _cFile = cFile;
            _cFileDownloaded = cFileDownloaded;
            _cFileDownloadedErr = cFileDownloadedErr;
        }

        public int CountFileForDownload { get { return _cFile; } }
        public int CountFileDownloaded { get { return _cFileDownloaded; } }
        public int CountFileDownloadedWithError { get { return _cFileDownloadedErr;  }  }
        /// <summary>
        /// The finished count includes failures, so success is the difference: 10 finished with 2
        /// errors gives 8.
        /// </summary>
        public int CountFileDownloadedWithSuccess { get { return _cFileDownloaded - _cFileDownloadedErr; } }
    }
    public class DownloadFileCompletedEventArgs : EventArgs
    {
        public string Url { get; set; }
        public object UserData { get; set; }
        public DownloadFileCompletedEventArgs(string url, object userData) 
        {
            Url = url;
            UserData = userData;
        }
    }
}
