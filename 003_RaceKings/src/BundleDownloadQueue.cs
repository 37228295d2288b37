using System;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;

// Queues up bundle downloads, and downloads them one at a time, in the
// order they were submitted.

public class BundleDownloadQueue : MonoBehaviour
{
    const Topic LogTopic = Topic.BundleManager;

    // Downloads queued up for later.
    List<BundleDownload>                                Queue;

    // Callbacks to call (with the number of pending downloads) whenever
    // queue contents change, and the prefix, if any, of those downloads.
    List<KeyValuePair<Action<int>, string>>             CountCallbacks;

    // Setting StopDownloading asks the downloader to stop fetching more data.
    bool                                                StopDownloading;

    // All queued downloads are downloaded sequentially until nothing is left,
    // then this is set to false.
    bool                                                Downloading;

    // Running total of how many bytes we downloaded from fully done downloads.
    int                                                 DoneBytes;

    // Number of bytes downloaded so far in Current.
    int                                                 CurrentBytes;

    // The number of queued downloads, including the one in progress.
    public int                                          Pending => Queue.Count + (Downloading ? 1 : 0);

    // The number of bytes downloaded so far.
    public int                                          DownloadedBytes => DoneBytes + CurrentBytes;

    // The number of bytes still to download.
    public int                                          RemainingBytes => TotalBytes - DownloadedBytes;

    // The total number of bytes to download.
    public int                                          TotalBytes { get; private set; }

    // Download progress for the current download.
    public float                                        CurrentProgress { get; private set; }

    // Download progress across all queued downloads.
    public float                                        OverallProgress => (float)(DoneBytes + CurrentBytes) / TotalBytes;

    // The bundle currently being downloaded.
    public BundleDownload                               Current { get; private set; }

    // Initialize the downloader.
    void Awake()
    {
        // The collections exist only after Awake, so calling Add or NotifyCount earlier hits a
        // null reference.
        Queue = new List<BundleDownload>();
        CountCallbacks = new List<KeyValuePair<Action<int>, string>>();
    }

    // Register a callback to be given the current download count
    // immediately, and updated when it changes.
    public void NotifyCount(Action<int> callback, string prefix = null)
    {
        var pair = new KeyValuePair<Action<int>, string>(callback, prefix);
        CountCallbacks.Add(pair);
        // A new callback hears the current count straight away, not just on the next change.
        Notify(pair);
    }

    // Queue a bundle for downloading.
    public void Add(BundleDownload download)
    {
        Queue.Add(download);
        // TotalBytes only grows here and in Insert. The retry paths subtract first, so a re-queued
        // bundle is counted once.
        TotalBytes += download.Bundle.Size;
        NotifyAll(download.Bundle.Name);
    }

    // Put a bundle at the specified position in the queue.
    public void Insert(int index, BundleDownload download)
    {
        Queue.Insert(index, download);
        TotalBytes += download.Bundle.Size;
        NotifyAll(download.Bundle.Name);
    }

    // Stop downloading the current file.
    public void Stop()
    {
        StopDownloading = true;
    }

    // Resume downloading.
    public void Continue()
    {
        StopDownloading = false;
    }

    // Download the queued bundles until the queue is empty.
    public IEnumerator<YieldInstruction> DownloadBundles()
    {
        Downloading = true;

        while (Queue.Count > 0)
        {
            // This check happens only between bundles. A stop in the middle of a download is
            // handled inside DownloadBundle.
            while (StopDownloading)
                yield return null;

            Current = Queue.TakeFirst();
            BundleInfo bundle = Current.Bundle;
            string     hash = bundle.Hash;
            string     url = string.Empty;
            CurrentProgress = 0;
            Info("Getting URL for bundle with hash {0} (name \"{1}\")...", hash, bundle.Name);

            // The local function lets the URL coroutine hand back its result. If it never calls
            // back, url stays empty.
            void StoreUrl(string result)
            {
                url = result;
            }

            yield return StartCoroutine(BundleManager.GetBundleUrl(hash, StoreUrl));

            Info("Downloading {0} from {1}...", bundle.Size.Item("byte"), url);

            // The using block disposes the fetcher however DownloadBundle ends: finished, failed
            // or stopped.
            using (WWW downloader = WWW.LoadFromCacheOrDownload(url, 0))
            {
                yield return StartCoroutine(DownloadBundle(Current, downloader));
            }

            // Pending still counts one item until the loop exits, because Downloading stays true.
            Current = null;
        }

        Downloading = false;
        Info("Finished downloading bundles");
    }

    // Download one bundle.
    IEnumerator<YieldInstruction> DownloadBundle(BundleDownload download, WWW downloader)
    {
        download.Start();

        BundleInfo bundle = download.Bundle;

        while (!downloader.isDone && downloader.error == null)
        {
            if (StopDownloading)
            {
                // Size is removed before Insert adds it back, so TotalBytes stays the same. For
                // example, a 500-byte bundle gives -500, then +500.
                download.Finish(false);
                CurrentBytes = 0;
                TotalBytes -= bundle.Size;
                // Putting it at the front means the same bundle is fetched first once Continue is
                // called.
                Insert(0, download);
                
                yield break;
            }

            float progress = downloader.progress;

            if (progress != CurrentProgress)
            {
                CurrentProgress = progress;
                // For example, progress 0.25 on a 4000-byte bundle gives 1000. OverallProgress is
                // (DoneBytes + CurrentBytes) / TotalBytes.
                CurrentBytes = (int)(CurrentProgress * bundle.Size);

                download.Update(progress);
            }

            yield return null;
        }

        string url = downloader.url;
        string error = downloader.error;

        if (error != null)
        {
            Error("Failed to download {0}: {1}", url, error);

            download.Finish(false);
            
            // Circular queue: put error’d bundle at the very end.
            CurrentBytes = 0;
            // A failed bundle goes to the back, and the outer loop keeps retrying until the
            // download succeeds.
            TotalBytes -= bundle.Size;
            Add(download);
        }
        else
        {
            CurrentProgress = 1;
            Info("Finished fetching {0}", url);

            download.Finish(true);

            // Only successful downloads add to DoneBytes.
            DoneBytes += bundle.Size;
            CurrentBytes = 0;
            NotifyAll(download.Bundle.Name);
        }
    }

    // Call all registered callbacks to report the current download count.
    void NotifyAll(string name)
    {
        foreach (var countCallback in CountCallbacks)
        {
            string prefix = countCallback.Value;

            // A null or empty prefix hears about every change. Otherwise only names starting with
            // the prefix trigger the callback.
            if (!string.IsNullOrEmpty(prefix) && !name.StartsWith(prefix))
                continue;

            Notify(countCallback);
        }
    }

    // Report the current number of queued downloads (optionally filtered by prefix).
    void Notify(KeyValuePair<Action<int>, string> countCallback)
    {
        int count = 0;
        string prefix = countCallback.Value;

        if (string.IsNullOrEmpty(prefix))
        {
            // This count excludes the download in progress, unlike Pending.
            count = Queue.Count;
        }
        else
        {
            foreach (BundleDownload download in Queue)
                if (download.Bundle.Name.StartsWith(prefix))
                    count += 1;
        }

        countCallback.Key(count);
    }

    // Informational logging, currently disabled.
    [StringFormatMethod("format")]
    static void Info(string format, params object[] args)
    {
    }
    
    // Log a warning to the Unity console.
    [StringFormatMethod("format")]
    static void Warn(string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, format, args);
    }

    // Log an error to the Unity console.
    [StringFormatMethod("format")]
    static void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }
}
