/*
 * Starts downloads through WebClient or WebRequest callbacks, each address only once, and counts
 * how many were queued, finished and failed so callers can wait until all are done. Download
 * records the address in _htFiles and starts the transfer. A repeat request for the same address
 * only adds its target path, and CopyDuplicateFilesAsync later copies the first file to those
 * extra targets. Each transfer ends in a callback that, according to AsyncMode, calls the sync or
 * async completion method. That method updates the counters under _lock and sets the wait handle
 * once the finished count equals the queued count.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Quaretix.InShop.Misc.LockTypes;
using System.Collections.Concurrent;
using Quaretix.InShop.BasicInterfaces;

namespace Quaretix.InShop.Misc.Utils
{
    public class FileDownloader
    {
        /// <summary>
        /// The first event fires when an address is queued or when its start fails. The other two
        /// fire on every completion, and the sync one fires inside _lock.
        /// </summary>
        public event EventHandler<DownloadFilesEventArgs> DownloadFilesCountChanged;
        public event EventHandler<DownloadFilesEventArgs> DownloadedFilesCountChanged;
        public event AsyncEventHandler<DownloadFilesEventArgs> DownloadedFilesCountChangedAsync;

        /// <summary>
        /// Only successful downloads raise these events. OnFileCompletedAsync also fires for each
        /// copied duplicate.
        /// </summary>
        public event EventHandler<DownloadFileCompletedEventArgs> OnFileCompleted;
        public event AsyncEventHandler<DownloadFileCompletedEventArgs> OnFileCompletedAsync;
        private object _lock = new object();

        /// <summary>
        /// These hold the queued, finished and failed counts, where finished includes failed. All
        /// work is done when the first two are equal, for example 5 queued and 5 finished.
        /// </summary>
        private LockLong _cFile = new LockLong(0);
        private LockLong _cFileDownloaded = new LockLong(0);
        private LockLong _cFileDownloadedErr = new LockLong(0);
        
        private string _lastError = string.Empty;

        private ConcurrentDictionary<string, string> _fileErrors = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// The key is the absolute address, compared as written. The list holds every
        /// target asked for that address, and its first entry is the file that is actually
        /// downloaded.
        /// </summary>
        private ConcurrentDictionary<string, List<FileHolder>> _htFiles = new ConcurrentDictionary<string, List<FileHolder>>(StringComparer.Ordinal);
        private LockBool _IsAllDownloaded = new LockBool(true);
        private bool _Async = false;
        private bool _IsDownloadCalled = false;
        /// <summary>
        /// Each FileDownloader waits on its own handle. It starts signalled, is reset when a
        /// download is queued, and is set again when the counts meet.
        /// </summary>
        private ManualResetEvent _AllDownloaded = new System.Threading.ManualResetEvent(true);
        public FileDownloader()
        {
        }
        public bool IsDownloadCalled { get { return _IsDownloadCalled; } }
        public bool AsyncMode { get => _Async; set => _Async = value; }
        public int CountFileForDownload { get { return _cFile.Int; } }
        public int CountFileDownloaded { get { return _cFileDownloaded.Int; } }
        public int CountDuplicateFilesCopied { get;  set; }

        public int CountFileDownloadedWithError { get { return _cFileDownloadedErr.Int; } }
        public int CountFileDownloadedWithSuccess { get { return _cFileDownloaded.Int - _cFileDownloadedErr.Int; } }

        public string LastError { get {
                lock (_lock)
                {
                    return _lastError;
                }
            } }

        public string StrActualState { get {
                lock (_lock)
                {
                    // Monitor locks are re-entrant, so reading LastError while this lock is held
                    // does not deadlock.
                    return "CountFileForDownload(" + CountFileForDownload + ") Success(" + CountFileDownloadedWithSuccess +
                ") Error(" + CountFileDownloadedWithError + ") LastError: " + LastError;
                }
        } }

        public IAbortRequest? AbortRequest { get; set; }
        public object? CustomData { get; set; }

        /// <summary>
        /// Carries the request and the target path through the BeginGetResponse state object,
        /// together with the caller's data.
        /// </summary>
        private class DownloadAsyncObject
        {
            public DownloadAsyncObject(WebRequest request, string filePath)
            {
                Request = request;
                FilePath = filePath;
            }
            public WebRequest Request { get; private set; }
            public string FilePath { get; private set; }
            public object UserData { get; set; }
        }
        
        public string Download(string url, string downloadPath)
        {
            return Download(url, downloadPath, null);
        }
        
        public string Download(string url, string downloadPath, object userData)
        {
            Uri uriUrl = null;
            string path;
            
            try

            {
                uriUrl = new Uri(url);
            }
            catch (Exception e)
            {
                throw new UriFormatException(string.Format("Neplatné url: {0}. ", url) + e.Message, e);
            }
            // The file name is the last segment of the address path, so .../img/12.jpg gives
            // 12.jpg. An address that ends in a slash gives an empty name, which the next overload
            // replaces.
            path = Path.GetFileName(uriUrl.LocalPath);

            return Download(uriUrl, downloadPath, path, eDownloadType.WebClient_FileAsync, 0, userData);
        }

        public string Download(Uri uri, string downloadPath, string filename, eDownloadType downType, int timeout)
        {
            return Download(uri, downloadPath, filename, downType, timeout, null);
        }

        public string Download(Uri uri, string downloadPath, string filename, eDownloadType downType, int timeout, object userData)
        {
            if (string.IsNullOrEmpty(filename)) 
            {
                // An empty name becomes a GUID.down name, so unnamed targets do not collide.
                filename = string.Format("{0}.down", Guid.NewGuid());
            }
            // GetFullPath resolves a relative downloadPath against the current directory. The
            // folder is created before any request is made.
            string fileFullName = Path.Combine(Path.GetFullPath(downloadPath), filename);
            string directoryPath = Path.GetDirectoryName(fileFullName);
            if (!Directory.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);
            lock (_lock)
            {
                _IsDownloadCalled = true;
                if (!_htFiles.ContainsKey(uri.AbsoluteUri))
                {

                    try
                    {
                        _cFile.Inc();
                        // The reset happens before the transfer starts, so a completion callback
                        // can only set the handle after it.
                        _AllDownloaded.Reset();
                        _IsAllDownloaded.Change(false);
                        _htFiles.TryAdd(uri.AbsoluteUri, new List<FileHolder>(new FileHolder[] { new FileHolder(fileFullName,userData) }));
                        if (DownloadFilesCountChanged != null)
                        {
                            DownloadFilesCountChanged(this, new DownloadFilesEventArgs(_cFile.Int, _cFileDownloaded.Int, _cFileDownloadedErr.Int));
                        }

                        switch (downType)
                        {
                            case eDownloadType.WebClient_FileAsync:
                                WebClient webClient = new WebClient();
                                webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadFileCompleted);
                                // The address is stored in the client's query string so the
                                // completion handler can read it back from the sender.
                                webClient.QueryString.Add("InternalFileURL", uri.ToString());
                                // userData travels as the user token and comes back as
                                // e.UserState.
                                webClient.DownloadFileAsync(uri, fileFullName, userData);
                                break;
                            case eDownloadType.WebRequest_Async:
                                WebRequest webRequest = WebRequest.Create(uri);
                                webRequest.Timeout = timeout;
                                DownloadAsyncObject downObject = new DownloadAsyncObject(webRequest, fileFullName);
                                downObject.UserData = userData;
                                webRequest.BeginGetResponse(new AsyncCallback(DownloadRequestCompleted), downObject);
                                break;
                        }
                        // The returned path is where the file will appear, not a finished file;
                        // completion arrives later through the callbacks.
                        return fileFullName;
                    }
                    catch (Exception e)
                    {
                        _lastError = e.Message;
                        _fileErrors.TryAdd(uri.AbsoluteUri, e.ToString());
                        _cFile.Dec();
                        _htFiles.TryRemove(uri.AbsoluteUri, out List<FileHolder> holder);
                        if (DownloadFilesCountChanged != null)
                        {
                            DownloadFilesCountChanged(this, new DownloadFilesEventArgs(_cFile.Int, _cFileDownloaded.Int, _cFileDownloadedErr.Int));
                        }
                        if (_cFile.Int == _cFileDownloaded.Int)
                        {
                            _AllDownloaded.Set();
                            _IsAllDownloaded.Change(true);
                        }
                        return string.Empty;
                    }
                }
                else
                {
                    // For a repeat address, this records the target for CopyDuplicateFilesAsync
                    // and returns the path of the file actually being downloaded. For example, a
                    // second request for the same image into folder B returns the path in folder
                    // A.
                    List<FileHolder> files = _htFiles[uri.AbsoluteUri];
                    files.Add( new FileHolder(fileFullName, userData)) ;
                    return files[0].FileName;
                }
            }
        }
        /// <summary>
        /// Must run after all downloads finish, because it copies from the first target's file.
        /// Each extra target is deleted first so that File.Copy does not fail on an existing file.
        /// </summary>
        public async Task CopyDuplicateFilesAsync()
        {
            foreach (var url in _htFiles.Keys)
            {
                var targets = _htFiles[url];
                if (targets.Count > 1)
                {
                    string source = targets[0].FileName;
                    // A failed download left no file to copy; its error is in Errors.
                    if (!File.Exists(source))
                        continue;
                    for (int i = 1; i < targets.Count; i++)
                    {
                        var targetFile = targets[i].FileName; 
                        if (File.Exists(targetFile))
                            File.Delete(targetFile);

                        File.Copy(source, targetFile);
                        CountDuplicateFilesCopied++;
                        if (OnFileCompletedAsync != null)
                        {
                            var args = new DownloadFileCompletedEventArgs(url, targets[i].UserData);
                            await OnFileCompletedAsync(this, args);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Updates the counters for one transfer under _lock, then raises OnFileCompleted outside
        /// the lock, for successes only. The handle is set in finally when this was the last file,
        /// so a handler that throws still releases the waiters.
        /// </summary>
        private void DownloadCompleted(Exception Error, bool bCancelled, string URL, object userData)
        {
            bool bIsAllDownloaded = false;
            try
            {
                bool bFireCompleted = true;
                lock (_lock)
                {
                    // A failed or cancelled transfer counts in both the error and the finished
                    // counters. _fileErrors keeps only the first error for each address, while
                    // _lastError holds the latest message plus any inner message.
                    if (Error != null | bCancelled)
                    {
                        bFireCompleted = false;
                        _cFileDownloadedErr.Inc();
                        if (!string.IsNullOrEmpty(Error.Message))
                        {
                            _lastError = Error.Message;
                            if (Error.InnerException != null) _lastError = _lastError + "; " + Error.InnerException.Message;
                            if (!string.IsNullOrEmpty(URL))
                            {
                                if (!_fileErrors.ContainsKey(URL))
                                {
                                    _fileErrors.TryAdd(URL, Error.ToString());
                                }
                            }
                        }
                    }
                    _cFileDownloaded.Inc();

                    if (_cFile.Int == _cFileDownloaded.Int) bIsAllDownloaded = true;
                    if (DownloadedFilesCountChanged != null)
                    {
                        DownloadedFilesCountChanged(this,
                            new DownloadFilesEventArgs(_cFile.Int, _cFileDownloaded.Int, _cFileDownloadedErr.Int));
                    }
                }
                if (bFireCompleted)
                {
                    if (OnFileCompleted != null) OnFileCompleted(this, new DownloadFileCompletedEventArgs(URL, userData));
                }
            }
            finally
            {
                if (bIsAllDownloaded)
                {
                    _AllDownloaded.Set();
                    _IsAllDownloaded.Change(true);
                }
            }
        }
        /// <summary>
        /// Does the same bookkeeping as DownloadCompleted, but awaits both events outside _lock.
        /// The counts passed to the progress event are read after the lock is released, so other
        /// completions may already have changed them.
        /// </summary>
        private async Task DownloadCompletedAsync(Exception Error, bool bCancelled, string URL, object userData)
        {
            bool isLastFile = false;
            try
            {
                bool success = true;
                lock (_lock)
                {
                    if (Error != null | bCancelled)
                    {
                        success = false;
                        _cFileDownloadedErr.Inc();
                        if (!string.IsNullOrEmpty(Error.Message))
                        {
                            _lastError = Error.Message;
                            if (Error.InnerException != null) _lastError = _lastError + "; " + Error.InnerException.Message;
                            if (!string.IsNullOrEmpty(URL))
                            {
                                if (!_fileErrors.ContainsKey(URL))
                                {
                                    _fileErrors.TryAdd(URL, Error.ToString());
                                }
                            }
                        }
                    }
                    _cFileDownloaded.Inc();

                    if (_cFile.Int == _cFileDownloaded.Int) 
                    {
                        isLastFile = true;
                    }
                }
                if (DownloadedFilesCountChangedAsync != null)
                    await DownloadedFilesCountChangedAsync(this,
                            new DownloadFilesEventArgs(_cFile.Int, _cFileDownloaded.Int, _cFileDownloadedErr.Int));

                if (success)
                {
                    if (OnFileCompletedAsync != null)
                     await OnFileCompletedAsync(this, new DownloadFileCompletedEventArgs(URL, userData));
                }
            }
            finally
            {
                if (isLastFile)
                {
                    _AllDownloaded.Set();
                    _IsAllDownloaded.Change(true);
                }
            }
        }
  
        /// <summary>
        /// Reads the address back from the client's query string, using an empty string if that
        /// fails. It then passes the error and cancel state to the completion path that AsyncMode
        /// selects.
        /// </summary>
        private async void DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            string fileURL = string.Empty;
            try
            {
                fileURL = ((WebClient)sender).QueryString["InternalFileURL"];
                ((WebClient)sender).Dispose();
            }
            catch
            {
            }
            Exception ex = e.Error;
            bool bCancelled = e.Cancelled;
            if (_Async)
                await DownloadCompletedAsync(ex, bCancelled, fileURL, e.UserState);
            else
                DownloadCompleted(ex, bCancelled, fileURL, e.UserState);
        }

        /// <summary>
        /// Ends the request and streams the body into the target file with a 16 KB buffer, opening
        /// the file for async I/O when AsyncMode is on. Any exception is passed on as the error.
        /// </summary>
        private async void DownloadRequestCompleted(IAsyncResult asyncResult)
        {
            Exception Error = null;
            object userData = null;
            string URL = null;
            try
            {
                DownloadAsyncObject downObject =
                    (DownloadAsyncObject)asyncResult.AsyncState;
                userData = downObject.UserData;

                WebRequest webRequest = downObject.Request;
                URL = webRequest.RequestUri.ToString();
                string filePath = downObject.FilePath;

                WebResponse webResponse = webRequest.EndGetResponse(asyncResult);
                using (Stream responseStream = webResponse.GetResponseStream())
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 16384, _Async))
                    {
                        if (_Async)
                            await responseStream.CopyToAsync(fileStream);
                        else
                            responseStream.CopyTo(fileStream);
                    }
                }
            }
            catch (Exception ex)
            {
                Error = ex;
            }
            if (_Async)
                await DownloadCompletedAsync(Error, false, URL, userData);
            else
                DownloadCompleted(Error, false, URL, userData);
        }

        public bool IsAllDownloaded()
        {
            lock (_lock)
            {
                return _cFile.Int == _cFileDownloaded.Int && _IsAllDownloaded.Bool;
            }
        }
        public bool WaitingForAllDownloaded()
        {
            return _AllDownloaded.WaitOne();
        }
        public bool WaitingForAllDownloaded(TimeSpan timeout)
        {
            return _AllDownloaded.WaitOne(timeout);
        }
        /// <summary>
        /// Polls the handle with a 1 ms wait every 50 ms, so an abort request can end the wait
        /// early. It returns false on abort or once the elapsed time reaches timeout; a 2 s timeout
        /// gives about 39 polls.
        /// </summary>
        public async Task<bool> WaitForAllDownloadedAsync(TimeSpan timeout)
        {
            var startTime = DateTime.Now;
            TimeSpan oneMS = new TimeSpan(0, 0, 0, 0, 1);
            while (!WaitingForAllDownloaded(oneMS))
            {
                if (AbortRequest != null && AbortRequest.IsAbortRequested())
                    return false;

                await Task.Delay(50);
                TimeSpan work = DateTime.Now - startTime;
                if (work >= timeout) return false;
            }  
            return true;
        }

        /// <summary>
        /// Builds one line per failed address from _fileErrors, which holds the full exception
        /// text.
        /// </summary>
        public List<string> GetErrors()
        {
            var result = new List<string>();
            lock (_lock)
            {
                foreach (var item in _fileErrors.Keys)
                {
                    string error = _fileErrors[item];
                    result.Add("Download file from \"" + item + "\" exception: " + error);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public ConcurrentDictionary<string, string> Errors { get { return _fileErrors; } }

        public enum eDownloadType
        {
            WebClient_FileAsync = 1,
            WebRequest_Async = 2
        }


        private class FileHolder
        {
            public string FileName;
            public object UserData;
            public FileHolder(string fileName,object userData)
            {FileName = fileName;
                UserData = userData;
            }
        }
    }
}
