using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace melmenex.uab
{
    /// <summary>
    /// The updater's state: the manifests found on the server, the updates chosen and where each one
    /// stands. It is saved under BaseDir and read back by the next Launcher.
    /// </summary>
    [Serializable]
    public class StateInfo
    {
        private const string StateFileName = "state.bin";

        /// <summary>
        /// Held while a state changes or is saved, by every launcher of the program: they share the file.
        /// </summary>
        private static readonly object saving = new object();
        private UpdateState updateState;
        private MgmtManifestBase[] manifests;
        private MgmtMainManifest mainManifest;
        private Dictionary<string, MgmtManifest> updateManifests = new Dictionary<string, MgmtManifest>();
        private Dictionary<string, long> bytesDownloaded = new Dictionary<string, long>();

        private static string StateFile
        {
            get { return Path.Combine(MgmtFactory.MgmtAppConfiguration.BaseDir, StateFileName); }
        }

        public static StateInfo Create()
        {
            if (File.Exists(StateFile))
            {
                using (FileStream stream = File.OpenRead(StateFile))
                {
                    return (StateInfo)new BinaryFormatter().Deserialize(stream);
                }
            }
            return new StateInfo();
        }

        public void SaveActualState()
        {
            lock (saving)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
                using (FileStream stream = File.Create(StateFile))
                {
                    new BinaryFormatter().Serialize(stream, this);
                }
            }
        }

        public static UpdateState FromTaskState(UpdaterTaskState taskState)
        {
            switch (taskState)
            {
                case UpdaterTaskState.Downloading: return UpdateState.DownloadProgress;
                case UpdaterTaskState.Downloaded: return UpdateState.DownloadCompleted;
                case UpdaterTaskState.DownloadError: return UpdateState.DownloadError;
                case UpdaterTaskState.ActivationInitializing: return UpdateState.ActivationInitializing;
                case UpdaterTaskState.ActivationInitializationAborted: return UpdateState.ActivationInitializationAborted;
                case UpdaterTaskState.Activating: return UpdateState.ActivationStarted;
                case UpdaterTaskState.ActivationError: return UpdateState.ActivationError;
                case UpdaterTaskState.Activated: return UpdateState.ActivationCompleted;
                default: return UpdateState.None;
            }
        }

        public UpdateState UpdateState
        {
            get { return updateState; }
        }

        /// <summary>
        /// Sets the overall state and that of the chosen update with the given id, and keeps the
        /// state with the manifests it stands for, so that a later start resumes from it.
        /// </summary>
        public void SetUpdateState(UpdateState state, string manifestId, bool success)
        {
            lock (saving)
            {
                updateState = state;
                if (manifestId != null && ManifestsToApply != null)
                {
                    foreach (ManifestInfo info in ManifestsToApply)
                    {
                        if (info.ManifestId == manifestId)
                            info.UpdateState = state;
                    }
                }
                SaveActualState();
            }
        }

        public void DownloadStarted(string manifestId)
        {
            lock (saving)
            {
                bytesDownloaded[manifestId] = 0;
            }
        }

        public void DownloadProgress(string manifestId, long bytes, UpdaterTaskState taskState)
        {
            lock (saving)
            {
                bytesDownloaded[manifestId] = bytes;
            }
        }

        public MgmtMainManifest MainManifest
        {
            get { return mainManifest; }
        }

        public Dictionary<string, MgmtManifest> UpdateManifests
        {
            get { return updateManifests; }
        }

        public bool ExistsManifests
        {
            get { return updateManifests.Count > 0; }
        }

        public List<ManifestInfo> ManifestsToApply { get; set; }

        /// <summary>
        /// The main manifest and the update manifests, as the server's check gave them.
        /// </summary>
        public MgmtManifestBase[] Manifests
        {
            get { return manifests; }
            set
            {
                manifests = value;
                mainManifest = null;
                updateManifests.Clear();
                if (value == null)
                    return;
                foreach (MgmtManifestBase manifest in value)
                {
                    if (manifest is MgmtMainManifest)
                        mainManifest = (MgmtMainManifest)manifest;
                    else if (manifest is MgmtManifest)
                        updateManifests[manifest.ManifestId] = (MgmtManifest)manifest;
                }
            }
        }

        public ManifestInfo GetManifestInfo(MgmtManifestBase manifest)
        {
            if (ManifestsToApply != null)
            {
                foreach (ManifestInfo info in ManifestsToApply)
                {
                    if (info.ManifestId == manifest.ManifestId)
                        return info;
                }
            }
            return new ManifestInfo(manifest.ManifestId, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Forgets the applied updates: the next start checks the server again.
        /// </summary>
        public void ResetStates()
        {
            updateState = UpdateState.None;
            Manifests = null;
            ManifestsToApply = null;
            bytesDownloaded.Clear();
        }
    }
}
