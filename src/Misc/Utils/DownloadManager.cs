/*
 * Runs a fixed pool of background workers that take download requests from an unbounded channel
 * and save each response to disk. Enqueue raises Total and writes an item. Each worker reads
 * items, counts them as in progress, downloads through the one shared HttpClient, then counts each
 * one as completed or failed and raises DownloadCompleted. WaitToFinishAsync closes the channel
 * and waits for the workers, so it must come after the last Enqueue. An abort request stops a
 * worker before its next item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Quaretix.InShop.BasicInterfaces;

namespace Quaretix.InShop.Misc.Utils;
public class DownloadItem
{
    public string Url { get; }
    public string FilePath { get; }
    public Action<string> OnCompleted { get; }

    public DownloadItem(string url, string filePath, Action<string> onCompleted)
    {
        Url = url;
        FilePath = filePath;
        OnCompleted = onCompleted;
    }
}
public class DownloadProgressEventArgs : EventArgs
{
    public int Total { get; set; }
    public int Completed { get; set; }
    public int InProgress { get; set; }
}
public class DownloadCompletedEventArgs : EventArgs
{
    public bool Success { get; set; }
    public string Url { get; set; } = "";
    public string FilePath { get; set; } = "";
    public Exception? Error { get; set; }
}

public class DownloadManager : IDisposable
{
    private IAbortableAction? _abortableAction;

    private readonly HttpClient _httpClient;
    private string _userAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64) ";
    private readonly Channel<DownloadItem> _channel;
    private readonly List<Task> _workers = new List<Task>();
    private int _total = 0;
    private int _completed = 0;
    private int _inProgress = 0;
    private int _withError = 0;
    private string _domain = "";
    private short _maxParallel = 0;
    private bool _disposed = false; 

    public int Total { get => _total; private set => _total = value; }
    public int Completed { get => _completed; private set => _completed = value; }
    public int InProgress { get => _inProgress; private set => _inProgress = value; }
    public int WithError { get => _withError; private set => _withError = value; }
    public string UserAgent
    {
        get => _userAgent;
        set
        {
            _userAgent = value;
            _httpClient.DefaultRequestHeaders.UserAgent.Clear();
            _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(value);
        }
    }
    public short MaxParallel { get => _maxParallel; private set => _maxParallel = value; }
    public event EventHandler<DownloadCompletedEventArgs>? DownloadCompleted;

    /// <summary>
    /// Maps a response media type to a file extension when the server sends no file name. Lookups
    /// ignore case. Octet-stream maps to an empty string, which DownloadAsync treats as no
    /// extension and replaces with .bin.
    /// </summary>
    Dictionary<string, string> ContentTypeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "image/jpeg", ".jpg" },
            { "image/png", ".png" },
            { "image/gif", ".gif" },
            { "image/webp", ".webp" },
            { "application/pdf", ".pdf" },
            { "application/acad", ".dwg" },
            { "image/vnd.dwg", ".dwg" },
            { "application/x-autocad", ".dwg" },
            { "application/octet-stream", "" },
        };

    public DownloadManager(short maxParallel, IAbortableAction? abortableAction, string domain)
    {
        _channel = Channel.CreateUnbounded<DownloadItem>();
        _abortableAction = abortableAction;
        _maxParallel = maxParallel;
        _domain = domain;

        _httpClient = new HttpClient();
        _httpClient.DefaultRequestHeaders.UserAgent.Clear();
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(_userAgent);

        // Workers start at once and wait on the channel until items arrive. With maxParallel at 0
        // or below, no worker starts and nothing enqueued is read.
        for (int c = 0; c < _maxParallel; c++)
        {
            _workers.Add(Task.Run(WorkerAsync));
        }

    }
    public async void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        // TryComplete accepts a channel that is already closed. The workers drain the items left
        // in the channel before WhenAll finishes.
        _channel.Writer.TryComplete();
        await Task.WhenAll(_workers);
        _httpClient.Dispose();
        GC.SuppressFinalize(this);
    }
    private void CloseChannel()
    {
        _channel.Writer.Complete();
    }
    public async Task WaitToFinishAsync()
    {
        CloseChannel();
        await Task.WhenAll(_workers);
    }
    public void Enqueue(string url, string filePath, Action<string>? onCompleted = null)
    {
        // přidání nového work item
        if (_disposed) throw new ObjectDisposedException(nameof(DownloadManager));

        // Total rises before the write, so Completed plus WithError can never run ahead of it.
        Interlocked.Increment(ref _total);
        _channel.Writer.TryWrite(new DownloadItem(url, filePath, onCompleted));
    }

    private async Task WorkerAsync()
    {
        // The outer loop waits for data and ends once the channel is completed and empty. The
        // inner loop drains every buffered item without awaiting again.
        while (await _channel.Reader.WaitToReadAsync())
        {
            if (_abortableAction != null && _abortableAction.IsAbortRequested())
                return;
            while (_channel.Reader.TryRead(out var item))
            {
                // The abort check runs once per item, so a worker can stop partway through a
                // batch. Items left behind are never counted in Completed or WithError.
                if (_abortableAction != null && _abortableAction.IsAbortRequested())
                    return;
              
                Interlocked.Increment(ref _inProgress);
                bool counted = false;
                try
                {
                    // Returns the file name with its extension, such as "1234.jpg". It returns an
                    // empty string if an abort was seen before the request, and that case still
                    // counts as completed.
                    string path = await DownloadAsync(item.Url, item.FilePath);
                    Interlocked.Increment(ref _completed);
                    Interlocked.Decrement(ref _inProgress);
                    counted = true;
                    // Both callbacks run on the worker's thread-pool thread.
                    item.OnCompleted?.Invoke(path);
                    DownloadCompleted?.Invoke(this,
                        new DownloadCompletedEventArgs
                        {
                            Url = item.Url,
                            FilePath = path,
                            Success = true
                        });
                }
                catch (Exception ex)
                {
                    // A callback that throws after the download was counted is no failed download.
                    if (counted)
                        continue;
                    Interlocked.Increment(ref _withError);
                    Interlocked.Decrement(ref _inProgress);
                    DownloadCompleted?.Invoke(this,
                        new DownloadCompletedEventArgs
                        {
                            Url = item.Url,
                            FilePath = item.FilePath,
                            Success = false,
                            Error = ex
                        });
                }
            }
        }
    }
    private async Task<string> DownloadAsync(string url, string filePathWithoutExtension)
    {
        if (_abortableAction != null && _abortableAction.IsAbortRequested())
            return "";
        using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();

        // The extension comes first from the Content-Disposition file name, then from the
        // media-type map, then falls back to .bin. For example, with no disposition, path
        // C:\img\1234 and type image/png, the file is saved as C:\img\1234.png and "1234.png" is
        // returned.
        string? extension = Path.GetExtension(GetFileNameFromHeaders(response));
        if (string.IsNullOrWhiteSpace(extension))
            extension = GetExtensionFromContentType(response.Content.Headers.ContentType?.MediaType);

        if (string.IsNullOrWhiteSpace(extension))
        {
            // Pokud pořád nic nemáš, dej aspoň nějakou příponu
            extension = ".bin";
        }

        string fullPath = filePathWithoutExtension + extension;

        // Zajistíme složku
        string? dir = Path.GetDirectoryName(fullPath);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // Uložení souboru
        using var input = await response.Content.ReadAsStreamAsync();
        // File.Create overwrites any existing file. Because the headers were read with
        // ResponseHeadersRead, the body streams straight to disk instead of being held in memory
        // first.
        using var output = File.Create(fullPath);
        await input.CopyToAsync(output);

        return Path.GetFileName(fullPath); // vrátí jen název souboru (např. "1234.jpg")
    }
    string? GetFileNameFromHeaders(HttpResponseMessage response)
    {
        var disposition = response.Content.Headers.ContentDisposition;
        if (disposition != null && !string.IsNullOrWhiteSpace(disposition.FileName))
        {
            // Quotes are trimmed because the header value may arrive quoted, so "\"a.pdf\""
            // becomes a.pdf.
            return disposition.FileName.Trim('"');
        }

        return null;
    }
    string? GetExtensionFromContentType(string? contentType)
    {
        if (contentType == null)
            return null;

        return ContentTypeMap.TryGetValue(contentType, out var mappedExtension) ? mappedExtension : null;

    }
}
