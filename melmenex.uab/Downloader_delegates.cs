/*
 * Declares the delegate types for download notifications. Manifest-level handlers get manifest or
 * download-start and progress args, while per-task handlers get TaskEventArgs or the task-specific
 * progress and error args.
 */
namespace melmenex.uab
{
    public delegate void DownloadCompletedEventHandler(object sender, ManifestEventArgs e);
    public delegate void DownloadErrorEventHandler(object sender, ManifestErrorEventArgs e);
    public delegate void DownloadProgressEventHandler(object sender, DownloadProgressEventArgs e);
    public delegate void DownloadStartedEventHandler(object sender, DownloadStartedEventArgs e);
    public delegate void DownloadTaskCompletedEventHandler(object sender, TaskEventArgs e);
    public delegate void DownloadTaskErrorEventHandler(object sender, DownloadTaskErrorEventArgs e);
    public delegate void DownloadTaskProgressEventHandler(object sender, DownloadTaskProgressEventArgs e);
    public delegate void DownloadTaskStartedEventHandler(object sender, TaskEventArgs e);
}
