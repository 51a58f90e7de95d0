namespace melmenex.uab
{
    /// <summary>
	/// Represents the state of this update task
	/// </summary>
	public enum UpdaterTaskState
	{
		/// <summary>
		/// None is zero, so a default-initialized task state reads None.
		/// </summary>
		None,
		Downloading,
		Downloaded,
		DownloadError,
		ActivationInitializing,
		ActivationInitializationAborted,
		Activating,
		ActivationError,
		Activated,
		Cancelled
	}
}
