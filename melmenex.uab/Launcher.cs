/*
 * Runs the client side of an update cycle. Start launches a pooling thread and a DoStart worker;
 * DoStart hooks the updater manager's download and activation events once and aligns saved state
 * with the registry. When the machine is online, it either checks for updates or resumes
 * downloads, depending on the stored UpdateState. Each updater event is recorded in the shared
 * ActualStateInfo and re-raised as UpdateStateChanged. Worker threads are tracked in one list that
 * the pooling thread prunes, and which it aborts and joins when End aborts it. End saves the
 * state, and with finalEnd also unhooks the events.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;

using melmenex.uab.Xsd.MainManifest;
using melmenex.uab.Xsd.Manifest;
using System.IO;

namespace melmenex.uab
{
    public class Launcher
    {
        /// <summary>
        /// Event data for UpdateStateChanged, carrying the state reached, the manifest it concerns
        /// and whether that step succeeded.
        /// </summary>
        public class UpdateStateChangedEventArgs : EventArgs
        {
            public UpdateState UpdateState { get; private set; }

            /// <summary>
            /// Null when the event reports the overall state, as DoStart and
            /// DoCheckForAvailableUpdates raise it, rather than a single manifest's step.
            /// </summary>
            public string ManifestId { get; private set; }

            public bool Success { get; private set; }


            public UpdateStateChangedEventArgs(UpdateState updateState, string manifestId, bool success)
            {
                this.UpdateState = updateState;
                this.ManifestId = manifestId;
                this.Success = success;
            }
        }

        /// <summary>
        /// Signature of the UpdateStateChanged event, which is raised on worker threads rather than
        /// the caller's thread.
        /// </summary>
        public delegate void UpdateStateChangedEventHandler(object sender, UpdateStateChangedEventArgs args);

        /// <summary>
        /// Chooses how ApplyUpdates runs: Synchron resumes pending updates on the calling thread,
        /// Asynchron hands the work to a PostProcessor.
        /// </summary>
        public enum ProcessMethod
        {
            Synchron,
            Asynchron
        }

        private const int ERROR_SUCCESS = 0;
        /// <summary>
        /// Backing delegate for UpdateStateChanged, changed only through the synchronized add and
        /// remove accessors.
        /// </summary>
        private UpdateStateChangedEventHandler updateStateChanged;
        /// <summary>
        /// Set by Start; End uses it both as the "was started" test and as the thread whose abort
        /// tears down every other worker.
        /// </summary>
        private Thread poolingThread;

        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);
        [DllImport("wininet.dll")]
        private static extern int InternetAttemptConnect(int reservedValue);

        /// <summary>
        /// Reports online only when InternetAttemptConnect returns ERROR_SUCCESS and
        /// InternetGetConnectedState then returns true; the &amp;&amp; means the state query is
        /// skipped if the attempt fails.
        /// </summary>
        public static bool IsConnected()
        {
            int Desc;

            // InternetAttemptConnect 0 means success!
            if (InternetAttemptConnect(0) == ERROR_SUCCESS && InternetGetConnectedState(out Desc, 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public event UpdateStateChangedEventHandler UpdateStateChanged
        {
            // Synchronized on an instance method locks the Launcher instance, so concurrent
            // subscribe and unsubscribe calls cannot lose a handler in the += or -= update.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.updateStateChanged += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.updateStateChanged -= value;
            }
        }

        private void OnUpdateStateChanged(UpdateState updateState, string manifestId, bool success)
        {
            // Raised on the updater worker threads, so handlers in a Windows Forms host must
            // marshal calls back to the UI thread; the handlers are read once, as the host may
            // unsubscribe meanwhile.
            UpdateStateChangedEventHandler handlers = this.updateStateChanged;
            if (handlers != null)
            {
                handlers(this, new UpdateStateChangedEventArgs(updateState, manifestId, success));
            }
        }

        /// <summary>
        /// Shared state for all workers and handlers: the manifests, the selection to apply and the
        /// current UpdateState, saved by End.
        /// </summary>
        public StateInfo ActualStateInfo { get; private set; }

        /// <summary>
        /// Download completion does not trust the updater: the state recorded and raised comes from
        /// re-checking every file's signature in ValidateDownload.
        /// </summary>
        private void ApplicationUpdater_DownloadCompleted(object sender, ManifestEventArgs e)
        {
            Console.WriteLine("Download Complete : {0}", e.Manifest.ManifestId);
            bool success = true;
            UpdateState updateState = ValidateDownload(e.Manifest, e.TaskId);
            this.ActualStateInfo.SetUpdateState(updateState, e.Manifest.ManifestId, success);
            OnUpdateStateChanged(updateState, e.Manifest.ManifestId, success);
        }

        /// <summary>
        /// Rebuilds each file's path as BaseDir\downloader\ApplicationId\taskId\Source, the same
        /// folder layout UpdaterTask.Init gives DownloadFilesBase, and compares the file against
        /// the signature listed in the manifest.
        /// </summary>
        private UpdateState ValidateDownload(MgmtManifestBase mgmtManifestBase, Guid taskId)
        {
            MgmtManifest mgmtManifest = mgmtManifestBase as MgmtManifest;

            for (int i = 0; i < mgmtManifest.Files.Count; i++)
            {
                string fileSignature = mgmtManifest.Files[i].Signature;

                string downloadFilesBase = Path.Combine(MgmtFactory.MgmtAppConfiguration.BaseDir, "downloader");
                downloadFilesBase = Path.Combine(downloadFilesBase, MgmtFactory.MgmtAppConfiguration.ApplicationId);
                downloadFilesBase = Path.Combine(downloadFilesBase, taskId.ToString());

                string fileFullPath = Path.Combine(downloadFilesBase, mgmtManifest.Files[i].Source);

                // The first file whose signature does not match ends the check; files after it are
                // not examined.
                if (!Utility.ValidateSignature(fileFullPath, fileSignature))
                {
                    // The signature of the 'FILE NAME' doesn't match the signature registered in the manifest file.
                    Logger.LogAndThrowException(new ApplicationUpdaterException(Resource.ResourceManager[Resource.MessageKey.DownloadError, fileFullPath]));

                    return UpdateState.DownloadError;
                }                
            }

            // Reached only when every listed file matched, including the case of a manifest with
            // no files.
            return UpdateState.DownloadCompleted;
        }

        /// <summary>
        /// Unlike the other handlers, success comes from the updater's own event data, so a
        /// completed but failed activation is recorded as ActivationCompleted with success false.
        /// </summary>
        private void updater_ActivationCompleted(object sender, ActivationCompleteEventArgs e)
        {
            Console.WriteLine("Activation Complete : {0}", e.Manifest.ManifestId);
            this.ActualStateInfo.SetUpdateState(UpdateState.ActivationCompleted, e.Manifest.ManifestId, e.Success);
            OnUpdateStateChanged(UpdateState.ActivationCompleted, e.Manifest.ManifestId, e.Success);
        }

        private void updater_DownloadError(object sender, ManifestErrorEventArgs e)
        {
            Console.WriteLine("Download Error : {0}", e.Manifest.ManifestId);
            bool success = false;
            this.ActualStateInfo.SetUpdateState(UpdateState.DownloadError, e.Manifest.ManifestId, success);
            OnUpdateStateChanged(UpdateState.DownloadError, e.Manifest.ManifestId, success);
        }

        /// <summary>
        /// Besides the state, records the total byte count and task state per manifest so
        /// ActualStateInfo can track progress.
        /// </summary>
        private void updater_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            Console.WriteLine("Download Progress for manifest: " + e.Manifest.ManifestId + "- Files: " + e.FilesTransferred + "/" + e.FilesTotal + " - Bytes: " + e.BytesTransferred + "/" + e.BytesTotal);
            bool success = true;
            this.ActualStateInfo.SetUpdateState(UpdateState.DownloadProgress, e.Manifest.ManifestId, success);
            this.ActualStateInfo.DownloadProgress(e.Manifest.ManifestId, e.BytesTotal, e.UpdateTaskState);
            OnUpdateStateChanged(UpdateState.DownloadProgress, e.Manifest.ManifestId, success);
        }

        /// <summary>
        /// Marks the manifest as started in ActualStateInfo before subscribers hear of it, so a
        /// handler that reads the state sees it already updated.
        /// </summary>
        private void updater_DownloadStarted(object sender, DownloadStartedEventArgs e)
        {
            Console.WriteLine("Download Started : {0}", e.Manifest.ManifestId);
            bool success = true;
            this.ActualStateInfo.SetUpdateState(UpdateState.DownloadStarted, e.Manifest.ManifestId, success);
            ActualStateInfo.DownloadStarted(e.Manifest.ManifestId);
            OnUpdateStateChanged(UpdateState.DownloadStarted, e.Manifest.ManifestId, success);
        }

        private void updater_ActivationError(object sender, ManifestErrorEventArgs e)
        {
            Console.WriteLine("Activation Error : {0}", e.Manifest.ManifestId);
            bool success = false;
            this.ActualStateInfo.SetUpdateState(UpdateState.ActivationError, e.Manifest.ManifestId, success);
            OnUpdateStateChanged(UpdateState.ActivationError, e.Manifest.ManifestId, success);
        }

        private void updater_ActivationInitializationAborted(object sender, ManifestEventArgs e)
        {
            Console.WriteLine("Activation Initialization Aborted : {0}", e.Manifest.ManifestId);
            bool success = false;
            this.ActualStateInfo.SetUpdateState(UpdateState.ActivationInitializationAborted, e.Manifest.ManifestId, success);
            OnUpdateStateChanged(UpdateState.ActivationInitializationAborted, e.Manifest.ManifestId, success);
        }

        private void updater_ActivationInitializing(object sender, ManifestEventArgs e)
        {
            Console.WriteLine("Activation Initializing : {0}", e.Manifest.ManifestId);
            bool success = true;
            this.ActualStateInfo.SetUpdateState(UpdateState.ActivationInitializing, e.Manifest.ManifestId, success);
            OnUpdateStateChanged(UpdateState.ActivationInitializing, e.Manifest.ManifestId, success);
        }

        private void updater_ActivationStarted(object sender, ManifestEventArgs e)
        {
            Console.WriteLine("Activation Started : {0}", e.Manifest.ManifestId);
            bool success = true;
            this.ActualStateInfo.SetUpdateState(UpdateState.ActivationStarted, e.Manifest.ManifestId, success);
            OnUpdateStateChanged(UpdateState.ActivationStarted, e.Manifest.ManifestId, success);
        }

        /// <summary>
        /// Loads or creates the persisted state at construction; no events are hooked until Start
        /// runs DoStart.
        /// </summary>
        public Launcher()
        {
            this.ActualStateInfo = StateInfo.Create();
        }

        /// <summary>
        /// Reconciles the in-memory state with what the registry recorded from earlier runs;
        /// DoStart calls it once, after hooking events.
        /// </summary>
        private void AlignStates()
        {
            RegistryManager.Current.AlignStates(this.ActualStateInfo);
        }

        public UpdateState UpdateState
        {
            get
            {
                return this.ActualStateInfo.UpdateState;
            }
        }

        /// <summary>
        /// Lists the updateType of each manifest in the main manifest that also has a loaded update
        /// manifest, in the main manifest's order.
        /// </summary>
        public List<string> GetManifestTypes()
        {
            List<string> list = new List<string>();

            MgmtMainManifest mainManifest = this.ActualStateInfo.MainManifest;
            Dictionary<string, MgmtManifest> updateManifests = this.ActualStateInfo.UpdateManifests;

            foreach (manifest mainManifestManifest in mainManifest.IncludedManifests)
            {
                if (updateManifests.ContainsKey(mainManifestManifest.manifestId))
                {
                    list.Add(mainManifestManifest.updateType);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the first included manifest whose updateType compares equal to the argument, or
        /// null for a null or empty argument or when none matches.
        /// </summary>
        public ManifestInfo GetManifestInfoFromUpdateType(string updateType)
        {
            if (string.IsNullOrEmpty(updateType))
                return null;
            
            MgmtMainManifest mainManifest = this.ActualStateInfo.MainManifest;

            foreach (manifest mainManifestManifest in mainManifest.IncludedManifests)
            {
                if (mainManifestManifest.updateType.CompareTo(updateType) == 0)
                {
                    return new ManifestInfo(mainManifestManifest.manifestId, mainManifestManifest.location,
                                            mainManifestManifest.fileSize, mainManifestManifest.link);
                }
            }

            return null;
        }

        /// <summary>
        /// Created on first use; the list is also the lock object guarding every add, prune and
        /// abort of tracked threads.
        /// </summary>
        private List<Thread> Threads
        {
            get 
            {
                if (this.threads == null)
                {
                    this.threads = new List<Thread>();
                }

                return this.threads;
            }
        }

        /// <summary>
        /// Every second, drops finished threads from the list. When End aborts this thread, the
        /// ThreadAbortException handler aborts and joins every other tracked thread and then clears
        /// the list.
        /// </summary>
        private void DoThreadPooling(Object state)
        {
            try
            {
                while (true)
                {
                    Thread.Sleep(1000);

                    lock (this.Threads)
                    {
                        // Counting down keeps the indices still to visit valid after RemoveAt; the
                        // loop stops above index 0, where Start places the pooling thread itself.
                        for (int index = Threads.Count - 1; index > 0; index--)
                        {
                            if (!Threads[index].IsAlive)
                            {
                                Logger.LogInformation(string.Format("Removing thread '{0}' from thread pool.", Threads[index].Name));
                                this.Threads.RemoveAt(index);
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                lock (this.Threads)
                {
                    foreach (Thread thread in this.Threads)
                    {
                        // The pooling thread is in the list too and must not abort or join itself.
                        if (!Thread.CurrentThread.Equals(thread))
                        {
                            Logger.LogInformation(string.Format("Aborting thread '{0}'.", thread.Name));
                            thread.Abort();
                            thread.Join();
                            Logger.LogInformation(string.Format("Thread '{0}' aborted.", thread.Name));
                        }
                    }

                    this.Threads.Clear();

                    Logger.LogInformation("Thread pooling finished");
                }
            }
        }

        /// <summary>
        /// Adding and starting happen under one lock, so the pooling scan never sees the thread in
        /// its not-yet-started state, when IsAlive is false and it would be pruned.
        /// </summary>
        private void StartThread(Thread thread, string name)
        {
            thread.Name = name;
            Logger.LogInformation(string.Format("Starting thread '{0}'.", name));

            lock (this.Threads)
            {
                this.Threads.Add(thread);

                thread.Start();
            }

            Logger.LogInformation(string.Format("Thread '{0}' started.", name));
        }

        private List<Thread> threads;
        private bool hooked;

        /// <summary>
        /// Both the pooling thread and DoStart run in the background, so Start returns at once;
        /// results arrive through UpdateStateChanged.
        /// </summary>
        public void Start()
        {
            this.poolingThread = new Thread(new ParameterizedThreadStart(this.DoThreadPooling));
            this.StartThread(poolingThread, "DoThreadPooling");
            this.StartThread(new Thread(new ThreadStart(this.DoStart)), "DoStart");
        }

        /// <summary>
        /// Does nothing if Start was never called. Aborting and joining the pooling thread makes
        /// its handler stop all other workers before the state is saved. finalEnd additionally
        /// removes the updater event handlers.
        /// </summary>
        public void End(bool finalEnd)
        {
            if (this.poolingThread == null)
                return;

            this.poolingThread.Abort();
            this.poolingThread.Join();

            if (finalEnd)
            {
                ApplicationUpdaterManager applicationUpdater = ApplicationUpdaterManager.GetUpdater();

                applicationUpdater.DownloadStarted -= this.updater_DownloadStarted;
                applicationUpdater.DownloadProgress -= this.updater_DownloadProgress;
                applicationUpdater.DownloadError -= this.updater_DownloadError;
                applicationUpdater.DownloadCompleted -= this.ApplicationUpdater_DownloadCompleted;

                applicationUpdater.ActivationStarted -= new ActivationStartedEventHandler(this.updater_ActivationStarted);
                applicationUpdater.ActivationInitializing -= new ActivationInitializingEventHandler(this.updater_ActivationInitializing);
                applicationUpdater.ActivationInitializationAborted -= new ActivationInitializationAbortedEventHandler(this.updater_ActivationInitializationAborted);
                applicationUpdater.ActivationError -= new ActivationErrorEventHandler(this.updater_ActivationError);
                applicationUpdater.ActivationCompleted -= this.updater_ActivationCompleted;
            }

            this.ActualStateInfo.SaveActualState();
        }

        /// <summary>
        /// Ignored when no manifests are known. Otherwise the selection replaces ManifestsToApply
        /// and the download runs on a tracked worker; errors are only written to the console.
        /// </summary>
        public void DownloadUpdates(ManifestInfo[] manifestInfos)
        {
            try
            {
                if (!this.ActualStateInfo.ExistsManifests)
                    return;

                this.ActualStateInfo.ManifestsToApply = new List<ManifestInfo>(manifestInfos);

                this.StartThread(new Thread(new ThreadStart(this.DoDownloadUpdates)), "DoDownloadUpdates");
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Following error has occured: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Also returns without action when no manifests are known; exceptions from either path are
        /// written to the console, not rethrown.
        /// </summary>
        public void ApplyUpdates(ProcessMethod processMethod)
        {
            try
            {
                if (!this.ActualStateInfo.ExistsManifests)
                    return;

                switch (processMethod)
                {
                    case ProcessMethod.Synchron:
                        this.DoApplyUpdates();
                        break;

                    case ProcessMethod.Asynchron:
                        PostProcessor postProcessor = new PostProcessor();
                        postProcessor.Execute();
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Following error has occured: {0}", ex.Message));
            }
        }

        public string ServerDirectory
        {
            get { return MgmtFactory.MgmtAppConfiguration.ServerDirectory; }
        }

        public string UpdateDirectory
        {
            get { return MgmtFactory.MgmtAppConfiguration.UpdateDirectory; }
        }

        /// <summary>
        /// The hooked flag keeps the nine handlers from being attached twice when Start runs again.
        /// The current state is then announced with a null manifest id, and, only when online, it
        /// decides the next step.
        /// </summary>
        private void DoStart()
        {
            if (!hooked)
            {
                ApplicationUpdaterManager applicationUpdater = ApplicationUpdaterManager.GetUpdater();
                applicationUpdater.DownloadStarted += new DownloadStartedEventHandler(this.updater_DownloadStarted);
                applicationUpdater.DownloadProgress += new DownloadProgressEventHandler(this.updater_DownloadProgress);
                applicationUpdater.DownloadError += new DownloadErrorEventHandler(this.updater_DownloadError);
                applicationUpdater.DownloadCompleted += new DownloadCompletedEventHandler(this.ApplicationUpdater_DownloadCompleted);

                applicationUpdater.ActivationStarted += new ActivationStartedEventHandler(this.updater_ActivationStarted);
                applicationUpdater.ActivationInitializing += new ActivationInitializingEventHandler(this.updater_ActivationInitializing);
                applicationUpdater.ActivationInitializationAborted += new ActivationInitializationAbortedEventHandler(this.updater_ActivationInitializationAborted);
                applicationUpdater.ActivationError += new ActivationErrorEventHandler(this.updater_ActivationError);
                applicationUpdater.ActivationCompleted += new ActivationCompletedEventHandler(this.updater_ActivationCompleted);

                AlignStates();
                hooked = true;
            }

            ApplyMainManifest();

            UpdateState updateState = this.ActualStateInfo.UpdateState;
            OnUpdateStateChanged(updateState, null, true);

            if (IsConnected())
            {
                // None and ActivationCompleted mean nothing is in flight, so a fresh check runs;
                // interrupted or failed downloads are resumed; any other state starts no work.
                switch (updateState)
                {
                    case UpdateState.None:
                    case UpdateState.ActivationCompleted:
                        this.StartThread(new Thread(new ThreadStart(this.DoCheckForAvailableUpdates)), "DoCheckForAvailableUpdates");
                        break;
                    case UpdateState.DownloadStarted:
                    case UpdateState.DownloadProgress:
                    case UpdateState.DownloadError:
                        this.StartThread(new Thread(new ThreadStart(this.DoDownloadUpdates)), "DoDownloadUpdates");
                        break;
                }
            }
        }

        /// <summary>
        /// Tasks left in the registry by an earlier run take priority: they become the selection,
        /// each with its state mapped from the task state and empty location fields, and no server
        /// check is made.
        /// </summary>
        internal void DoCheckForAvailableUpdates()
        {
            melmenex.uab.Configuration.UpdaterConfigurationView.AppConfigurationFile = MgmtAppConfiguration.AppConfigurationFile;

            // We check updates pending to be executed in last attempt.
            UpdaterTask[] tasks = RegistryManager.Current.GetTasks();

            if (tasks != null && tasks.Length > 0)
            {
                List<ManifestInfo> manifestInfos = new List<ManifestInfo>(tasks.Length);

                foreach (UpdaterTask task in tasks)
                {
                    ManifestInfo manifestInfo = new ManifestInfo(task.Manifest.ManifestId, string.Empty, string.Empty, string.Empty);
                    manifestInfo.UpdateState = StateInfo.FromTaskState(task.State);
                    manifestInfos.Add(manifestInfo);
                }

                this.ActualStateInfo.ManifestsToApply = manifestInfos;

                OnUpdateStateChanged(this.ActualStateInfo.UpdateState, null, true);
                return;
            }

            // CheckForNewUpdates is called only when no manifests are already known. State events
            // are raised only when the state actually changes, to None or to UpdatesAvailable.
            if (!this.ActualStateInfo.ExistsManifests && !this.CheckForNewUpdates())
            {
                if (this.ActualStateInfo.UpdateState != UpdateState.None)
                {
                    this.ActualStateInfo.SetUpdateState(UpdateState.None, null, true);
                    OnUpdateStateChanged(UpdateState.None, null, true);
                    return;
                }
            }
            else if (this.ActualStateInfo.UpdateState != UpdateState.UpdatesAvailable)
            {
                this.ActualStateInfo.SetUpdateState(UpdateState.UpdatesAvailable, null, true);
                OnUpdateStateChanged(UpdateState.UpdatesAvailable, null, true);
            }
        }

        /// <summary>
        /// Marks each manifest for download and starts the updater's download. For example, a
        /// selected manifest still in DownloadProgress gets Apply true, while one that is selected
        /// but in DownloadError, or not selected at all, gets Apply false.
        /// </summary>
        internal void DoDownloadUpdates()
        {
            try
            {
                melmenex.uab.Configuration.UpdaterConfigurationView.AppConfigurationFile = MgmtAppConfiguration.AppConfigurationFile;

                ApplicationUpdaterManager manager = ApplicationUpdaterManager.GetUpdater();

                foreach (MgmtManifestBase manifest in this.ActualStateInfo.Manifests)
                {
                    if(IsToApply(manifest, this.ActualStateInfo.ManifestsToApply) && IsToDownload(this.ActualStateInfo.GetManifestInfo(manifest)))
                        manifest.Apply = true;
                    else
                        manifest.Apply = false;
                }

                // Pending downloads are re-entered into the manager before the main manifest is
                // handled and the new download begins.
                manager.ReEnterDownloads(this.ActualStateInfo);

                ApplyMainManifest();

                manager.BeginDownload(this.ActualStateInfo.Manifests, MgmtFactory.MgmtAppConfiguration.ApplicationId);
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Following error has occured: {0}", ex.Message));
            }
        }

        /// <summary>
        /// True when the selection has exactly one entry fewer than the known manifests and states
        /// can be reset; for example, 3 selected out of 4 manifests qualifies, 2 out of 4 does not.
        /// </summary>
        private bool IsMainManifestToApply
        {
            get
            {
                return
                    this.ActualStateInfo.ManifestsToApply != null && this.ActualStateInfo.Manifests != null &&
                    (this.ActualStateInfo.ManifestsToApply.Count + 1) == this.ActualStateInfo.Manifests.Length
                    && CanResetStates;
            }
        }

        /// <summary>
        /// Requires a state other than UpdatesAvailable, a non-empty selection and no tasks pending
        /// in the registry.
        /// </summary>
        private bool CanResetStates
        {
            get
            {
                return
                    this.ActualStateInfo.UpdateState != UpdateState.UpdatesAvailable &&
                    this.ActualStateInfo.ManifestsToApply != null && this.ActualStateInfo.ManifestsToApply.Count > 0
                    && RegistryManager.Current.GetTasks().Length == 0;
            }
        }


        /// <summary>
        /// Commits the main manifest when IsMainManifestToApply holds, then resets states if
        /// allowed. Both tests read the same state, so a commit always comes before the reset.
        /// </summary>
        private void ApplyMainManifest()
        {
            if (IsMainManifestToApply)
            {
                ManifestManager manager = new ManifestManager();
                manager.CommitUpdate(this.ActualStateInfo.MainManifest);
            }

            if (CanResetStates)
            {
                this.ActualStateInfo.ResetStates();
            }
        }

        /// <summary>
        /// Resumes updates the updater manager has pending; errors are written to the console
        /// rather than thrown to the host.
        /// </summary>
        internal void DoApplyUpdates()
        {
            try
            {
                ApplicationUpdaterManager.GetUpdater().ResumePendingUpdates();
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Following error has occured: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Linear search by ManifestId using string.CompareTo; the first equal id returns true.
        /// </summary>
        private static bool IsToApply(MgmtManifestBase manifest, List<ManifestInfo> manifestInfos)
        {
            foreach (ManifestInfo manifestInfo in manifestInfos)
            {
                if (manifest.ManifestId.CompareTo(manifestInfo.ManifestId) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only manifests that are new or whose download was started but not finished are
        /// downloaded again.
        /// </summary>
        private static bool IsToDownload(ManifestInfo manifestInfo)
        {
            switch (manifestInfo.UpdateState)
            {
                case UpdateState.None:
                case UpdateState.DownloadStarted:
                case UpdateState.DownloadProgress:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Replaces the known manifests with the server's answer. Any exception is written to the
        /// console and reported as false, the same result as finding nothing.
        /// </summary>
        private bool CheckForNewUpdates()
        {
            try
            {
                melmenex.uab.Configuration.UpdaterConfigurationView.AppConfigurationFile = MgmtAppConfiguration.AppConfigurationFile;

                ApplicationUpdaterManager manager = ApplicationUpdaterManager.GetUpdater();
                this.ActualStateInfo.Manifests = manager.CheckForUpdates();
                return this.ActualStateInfo.ExistsManifests;
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Following error has occured: {0}", ex.Message));
                return false;
            }
        }
    }
}
