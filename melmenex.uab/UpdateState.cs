/*
 * Lists the overall update stages, from pending tasks and available updates through download and
 * activation outcomes.
 */
namespace melmenex.uab
{
    public enum UpdateState
    {
        None,
        PendingTasks,
        UpdatesAvailable,
        DownloadStarted,
        DownloadProgress,
        DownloadError,
        DownloadCompleted,
        ActivationStarted,
        ActivationInitializing,
        ActivationInitializationAborted,
        ActivationError,
        ActivationCompleted
    }
}
