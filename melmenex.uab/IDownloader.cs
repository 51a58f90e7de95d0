/*
 * Defines the contract for components that fetch an UpdaterTask's files, with a blocking call and
 * a non-blocking call, cancellation, and per-task events.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using melmenex.uab.Configuration;
using melmenex.uab.Utilities;


namespace melmenex.uab
{
    /// <summary>
    /// Instances are built through DownloaderCustomFactory, and DownloaderProviderDataRetriever
    /// maps them to their configuration entry.
    /// </summary>
    [CustomFactory(typeof(DownloaderCustomFactory))]
    [ConfigurationNameMapper(typeof(DownloaderProviderDataRetriever))]
    public interface IDownloader
    {
        void Download(UpdaterTask task, TimeSpan maxWaitTime);
        void BeginDownload(UpdaterTask task);

        /// <summary>
        /// The bool result reports whether the cancel took effect for the given task.
        /// </summary>
        bool CancelDownload(UpdaterTask task);

        event DownloadTaskProgressEventHandler DownloadProgress;
        event DownloadTaskStartedEventHandler DownloadStarted;
        event DownloadTaskCompletedEventHandler DownloadCompleted;
        event DownloadTaskErrorEventHandler DownloadError;
    }
}
