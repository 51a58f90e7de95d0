/*
 * Carries the data of updater events in two layers. TaskEventArgs and its subclasses carry the
 * UpdaterTask that downloaders report on, while the other classes carry the manifest that the
 * manager's listeners see, together with the task id, the exception, the success flag or the
 * progress counts. Each value is set in the constructor and is read-only afterwards.
 */
using System;

namespace melmenex.uab
{
    public class ManifestEventArgs : EventArgs
    {
        /// <summary>
        /// TaskId lets a listener match completion and activation events to the task that raised
        /// them.
        /// </summary>
        public ManifestEventArgs(MgmtManifestBase manifest, Guid taskId)
        {
            Manifest = manifest;
            TaskId = taskId;
        }
        public MgmtManifestBase Manifest { get; private set; }
        public Guid TaskId { get; private set; }
    }

    public class ManifestErrorEventArgs : EventArgs
    {
        public ManifestErrorEventArgs(MgmtManifestBase manifest, Exception exception)
        {
            Manifest = manifest;
            Exception = exception;
        }
        public MgmtManifestBase Manifest { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class ActivationCompleteEventArgs : EventArgs
    {
        public ActivationCompleteEventArgs(MgmtManifestBase manifest, bool success)
        {
            Manifest = manifest;
            Success = success;
        }
        public MgmtManifestBase Manifest { get; private set; }
        public bool Success { get; private set; }
    }

    public class DownloadStartedEventArgs : EventArgs
    {
        public DownloadStartedEventArgs(MgmtManifestBase manifest)
        {
            Manifest = manifest;
        }
        public MgmtManifestBase Manifest { get; private set; }
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Copies the four counts from the downloader's args and adds the task state; with
        /// FileDownloader, after the second of two files of 100 and 300 bytes, this gives 2 of 2
        /// files and 400 of 400 bytes.
        /// </summary>
        public DownloadProgressEventArgs(MgmtManifestBase manifest, DownloadTaskProgressEventArgs e, UpdaterTaskState updateTaskState)
        {
            Manifest = manifest;
            FilesTransferred = e.FilesTransferred;
            FilesTotal = e.FilesTotal;
            BytesTransferred = e.BytesTransferred;
            BytesTotal = e.BytesTotal;
            UpdateTaskState = updateTaskState;
        }
        public MgmtManifestBase Manifest { get; private set; }
        public int FilesTransferred { get; private set; }
        public int FilesTotal { get; private set; }
        public long BytesTransferred { get; private set; }
        public long BytesTotal { get; private set; }
        public UpdaterTaskState UpdateTaskState { get; private set; }
    }

    /// <summary>
    /// Base for downloader events; the manager reads Task.Manifest and Task.State from it to build
    /// its own args.
    /// </summary>
    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs(UpdaterTask task)
        {
            Task = task;
        }
        public UpdaterTask Task { get; private set; }
    }

    public class DownloadTaskErrorEventArgs : TaskEventArgs
    {
        public DownloadTaskErrorEventArgs(UpdaterTask task, Exception exception) : base(task)
        {
            Exception = exception;
        }
        public Exception Exception { get; private set; }
    }

    public class DownloadTaskProgressEventArgs : TaskEventArgs
    {
        /// <summary>
        /// Counts are cumulative: FileDownloader passes the number of files copied so far and their
        /// summed byte lengths against the totals. Bytes are long, so totals beyond the int range
        /// fit.
        /// </summary>
        public DownloadTaskProgressEventArgs(UpdaterTask task, int filesTransferred, int filesTotal, long bytesTransferred, long bytesTotal)
            : base(task)
        {
            FilesTransferred = filesTransferred;
            FilesTotal = filesTotal;
            BytesTransferred = bytesTransferred;
            BytesTotal = bytesTotal;
        }
        public int FilesTransferred { get; private set; }
        public int FilesTotal { get; private set; }
        public long BytesTransferred { get; private set; }
        public long BytesTotal { get; private set; }
    }

    public class ActivationTaskCompleteEventArgs : EventArgs { }
    public class ActivationTaskErrorEventArgs : EventArgs { }
    public class PendingUpdatesDetectedEventArgs : EventArgs { }
}
