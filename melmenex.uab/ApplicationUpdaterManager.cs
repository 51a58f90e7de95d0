/*
 * Drives an update from the server check to activation. CheckForUpdates reads the manifests and
 * filters out committed ones. BeginDownload and ReEnterDownloads hand tasks to a downloader made
 * for each task, and its events become the manager's download events and task states saved in
 * RegistryManager. ResumePendingUpdates then activates each task saved as Downloaded through an
 * ActivationManager; on success it unregisters the task and commits its manifest, so later checks
 * leave it out. The lock on checking keeps the download-completed check and activation from
 * overlapping, since FileDownloader reports from its own thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using melmenex.uab.Activator;

namespace melmenex.uab
{
    /// <summary>
    /// Checks the server for updates, downloads the chosen ones through the configured downloader,
    /// and activates the downloaded ones; each step is reported through its event.
    /// </summary>
    public class ApplicationUpdaterManager
    {
        /// <summary>
        /// Created when the type is initialised; GetUpdater hands out this same instance every
        /// time.
        /// </summary>
        private static readonly ApplicationUpdaterManager updater = new ApplicationUpdaterManager();

        /// <summary>
        /// Held while a finished download is checked and while downloaded updates are activated,
        /// so that only a download that passed its check is activated.
        /// </summary>
        private readonly object checking = new object();

        public event DownloadStartedEventHandler DownloadStarted;
        public event DownloadProgressEventHandler DownloadProgress;
        public event DownloadErrorEventHandler DownloadError;
        public event DownloadCompletedEventHandler DownloadCompleted;
        public event ActivationStartedEventHandler ActivationStarted;
        public event ActivationInitializingEventHandler ActivationInitializing;
        public event ActivationInitializationAbortedEventHandler ActivationInitializationAborted;
        public event ActivationErrorEventHandler ActivationError;
        public event ActivationCompletedEventHandler ActivationCompleted;

        public static ApplicationUpdaterManager GetUpdater()
        {
            return updater;
        }

        /// <summary>
        /// Reads the main manifest and its update manifests from the server path of the configuration.
        /// Gives the main manifest followed by the update manifests not applied yet, or nothing.
        /// </summary>
        public MgmtManifestBase[] CheckForUpdates()
        {
            string mainManifestPath = MgmtFactory.MgmtAppConfiguration.MainManifestServerUri.LocalPath;
            MgmtMainManifest mainManifest = new MgmtMainManifest(mainManifestPath);
            ManifestManager manifestManager = new ManifestManager();
            List<MgmtManifestBase> manifests = new List<MgmtManifestBase>();
            // If the main manifest's id is already committed, none of its included manifests are
            // read.
            if (!manifestManager.IsCommitted(mainManifest))
            {
                foreach (Xsd.MainManifest.manifest included in mainManifest.IncludedManifests)
                {
                    // Included locations are relative to the main manifest's folder: /srv/main.xml
                    // with location u1/m.xml gives /srv/u1/m.xml.
                    MgmtManifest manifest = new MgmtManifest(Path.Combine(Path.GetDirectoryName(mainManifestPath), included.location));
                    if (!manifestManager.IsCommitted(manifest))
                    {
                        manifests.Add(manifest);
                    }
                }
            }
            // With no pending update the main manifest is left out as well, so an empty array
            // means there is nothing to download.
            if (manifests.Count == 0)
            {
                return new MgmtManifestBase[0];
            }
            manifests.Insert(0, mainManifest);
            return manifests.ToArray();
        }

        /// <summary>
        /// Starts a download task for each update manifest marked to apply.
        /// </summary>
        public void BeginDownload(MgmtManifestBase[] manifests, string applicationId)
        {
            foreach (MgmtManifestBase manifest in manifests)
            {
                // The main manifest at index 0 is not an MgmtManifest and is skipped; only update
                // manifests marked Apply get a task.
                if (manifest.Apply && manifest is MgmtManifest)
                {
                    Download(new UpdaterTask(manifest, applicationId));
                }
            }
        }

        /// <summary>
        /// Starts again the downloads that a former run left unfinished or refused.
        /// </summary>
        public void ReEnterDownloads(StateInfo stateInfo)
        {
            foreach (UpdaterTask task in RegistryManager.Current.GetTasks())
            {
                // Only tasks that a former run left downloading or refused are restarted; tasks in
                // other states are left as they are.
                if (task.State != UpdaterTaskState.Downloading && task.State != UpdaterTaskState.DownloadError)
                    continue;
                foreach (MgmtManifestBase manifest in stateInfo.Manifests)
                {
                    // Clearing Apply makes a BeginDownload over the same manifests skip this
                    // update instead of starting a second task for it.
                    if (manifest.Equals(task.Manifest))
                        manifest.Apply = false;
                }
                Download(task);
            }
        }

        private void Download(UpdaterTask task)
        {
            // The task is saved as Downloading before the downloader starts, so if the process
            // ends mid-download, ReEnterDownloads finds it on the next run.
            task.State = UpdaterTaskState.Downloading;
            RegistryManager.Current.RegisterTask(task);
            // Type.GetType with true throws if the configured downloader type cannot be found; a
            // new downloader is made for each task, so each handler below is attached once per
            // task.
            IDownloader downloader = (IDownloader)System.Activator.CreateInstance(Type.GetType(MgmtFactory.MgmtAppConfiguration.DownloaderTypeName, true));
            downloader.DownloadStarted += new DownloadTaskStartedEventHandler(this.Downloader_DownloadStarted);
            downloader.DownloadProgress += new DownloadTaskProgressEventHandler(this.Downloader_DownloadProgress);
            downloader.DownloadError += new DownloadTaskErrorEventHandler(this.Downloader_DownloadError);
            downloader.DownloadCompleted += new DownloadTaskCompletedEventHandler(this.Downloader_DownloadCompleted);
            downloader.BeginDownload(task);
        }

        #region downloader events
        private void Downloader_DownloadStarted(object sender, TaskEventArgs e)
        {
            if (DownloadStarted != null)
                DownloadStarted(this, new DownloadStartedEventArgs(e.Task.Manifest));
        }

        private void Downloader_DownloadProgress(object sender, DownloadTaskProgressEventArgs e)
        {
            // The task's own state goes out with the counts; it is Downloading while the copy
            // runs.
            if (DownloadProgress != null)
                DownloadProgress(this, new DownloadProgressEventArgs(e.Task.Manifest, e, e.Task.State));
        }

        private void Downloader_DownloadError(object sender, DownloadTaskErrorEventArgs e)
        {
            OnDownloadError(e.Task, e.Exception);
        }

        /// <summary>
        /// The listeners check the finished download; one that refuses it (a file does not match
        /// its signature) makes it a download error. No activation runs meanwhile.
        /// </summary>
        private void Downloader_DownloadCompleted(object sender, TaskEventArgs e)
        {
            lock (checking)
            {
                // Downloaded is saved before the listeners check the files. A listener that throws
                // turns the task into DownloadError through OnDownloadError, which saves that
                // state over this one.
                e.Task.State = UpdaterTaskState.Downloaded;
                RegistryManager.Current.RegisterTask(e.Task);
                try
                {
                    if (DownloadCompleted != null)
                        DownloadCompleted(this, new ManifestEventArgs(e.Task.Manifest, e.Task.TaskId));
                }
                catch (Exception ex)
                {
                    OnDownloadError(e.Task, ex);
                }
            }
        }
        #endregion

        private void OnDownloadError(UpdaterTask task, Exception exception)
        {
            Logger.LogInformation(exception.Message);
            // A refused task stays registered as DownloadError, and ReEnterDownloads restarts it
            // on a later run.
            task.State = UpdaterTaskState.DownloadError;
            RegistryManager.Current.RegisterTask(task);
            if (DownloadError != null) DownloadError(this, new ManifestErrorEventArgs(task.Manifest, exception));
        }

        /// <summary>
        /// Activates every downloaded update: its activation tasks install it, and the task is done.
        /// </summary>
        public void ResumePendingUpdates()
        {
            lock (checking)
            {
                ResumeDownloadedUpdates();
            }
        }

        private void ResumeDownloadedUpdates()
        {
            foreach (UpdaterTask task in RegistryManager.Current.GetTasks())
            {
                // Only tasks saved as Downloaded are activated; each task is handled on its own,
                // and a failure moves on to the next task.
                if (task.State != UpdaterTaskState.Downloaded)
                    continue;
                ManifestEventArgs args = new ManifestEventArgs(task.Manifest, task.TaskId);
                ActivationManager activation = new ActivationManager();
                try
                {
                    // ActivationInitializing is set in memory only; the task is saved again when
                    // it aborts, fails or completes. A listener that throws here counts as an
                    // activation error.
                    task.State = UpdaterTaskState.ActivationInitializing;
                    if (ActivationInitializing != null) ActivationInitializing(this, args);
                    activation.Prepare(task);
                }
                catch (ActivationPausedException)
                {
                    // A processor that pauses, such as FileInstaller when a downloaded file is
                    // missing, leaves the task registered as aborted rather than failed.
                    task.State = UpdaterTaskState.ActivationInitializationAborted;
                    RegistryManager.Current.RegisterTask(task);
                    if (ActivationInitializationAborted != null) ActivationInitializationAborted(this, args);
                    continue;
                }
                catch (Exception ex)
                {
                    OnActivationError(task, ex);
                    continue;
                }
                try
                {
                    // Execution starts only after every processor was prepared; if it fails,
                    // ActivationManager has already called OnError before the exception reaches
                    // the catch below.
                    task.State = UpdaterTaskState.Activating;
                    if (ActivationStarted != null) ActivationStarted(this, args);
                    activation.Execute();
                }
                catch (Exception ex)
                {
                    OnActivationError(task, ex);
                    continue;
                }
                // Success unregisters the task and commits its manifest id, so CheckForUpdates
                // leaves the update out from now on; Success is always true here because each
                // failure continues above.
                task.State = UpdaterTaskState.Activated;
                RegistryManager.Current.UnRegisterTask(task);
                new ManifestManager().CommitUpdate(task.Manifest);
                if (ActivationCompleted != null) ActivationCompleted(this, new ActivationCompleteEventArgs(task.Manifest, true));
            }
        }

        private void OnActivationError(UpdaterTask task, Exception exception)
        {
            Logger.LogInformation(exception.Message);
            task.State = UpdaterTaskState.ActivationError;
            RegistryManager.Current.RegisterTask(task);
            if (ActivationError != null) ActivationError(this, new ManifestErrorEventArgs(task.Manifest, exception));
        }
    }
}
