/*
 * Declares the delegate types for activation notifications, each taking the sender and an
 * event-args object. Manifest-level events use ManifestEventArgs or ManifestErrorEventArgs, and
 * per-task events use TaskEventArgs or the activation task args. The task initialization-aborted
 * handler reuses ActivationTaskErrorEventArgs, so its subscribers receive error details.
 */
namespace melmenex.uab
{
    public delegate void ActivationCompletedEventHandler(object sender, ActivationCompleteEventArgs e);
    public delegate void ActivationErrorEventHandler(object sender, ManifestErrorEventArgs e);
    public delegate void ActivationInitializationAbortedEventHandler(object sender, ManifestEventArgs e);
    public delegate void ActivationInitializingEventHandler(object sender, ManifestEventArgs e);
    public delegate void ActivationStartedEventHandler(object sender, ManifestEventArgs e);
    public delegate void ActivationTaskCompletedEventHandler(object sender, ActivationTaskCompleteEventArgs e);
    public delegate void ActivationTaskErrorEventHandler(object sender, ActivationTaskErrorEventArgs e);
    public delegate void ActivationTaskInitializationAbortedEventHandler(object sender, ActivationTaskErrorEventArgs e);
    public delegate void ActivationTaskInitializingEventHandler(object sender, TaskEventArgs e);
    public delegate void ActivationTaskStartedEventHandler(object sender, TaskEventArgs e);

    /// <summary>
    /// Signature for the notification that pending updates were found, with details carried in
    /// PendingUpdatesDetectedEventArgs.
    /// </summary>
    public delegate void PendingUpdatesDetectedEventHandler(object sender, PendingUpdatesDetectedEventArgs e);
}
