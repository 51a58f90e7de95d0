using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using melmenex.uab.Xsd.Manifest;
using melmenex.uab.Xsd.MainManifest;

namespace melmenex.uab
{
    /// <summary>
    /// Class to manage Update Tasks
    /// </summary>
    [Serializable]
    public class UpdaterTask : ISerializable
    {
        /// <summary>
        /// private member variables
        /// </summary>
        private Guid id;
        /// <summary>
        /// Serialized under the key "_donwnloadFilesBase", which tasks saved by earlier runs use.
        /// </summary>
        private string downloadFilesBase;
        private MgmtManifestBase manifest;
        private StateBag context;
        private UpdaterTaskState state;
        /// <summary>
        /// This object is not serialized, so it stays null after deserialization and SyncRoot then
        /// returns null.
        /// </summary>
        private object syncRoot = new Object();

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdaterTask"/> class.
        /// </summary>
        /// <param name="manifest">The manifest.</param>
        /// <param name="applicationId">The application id.</param>
        public UpdaterTask(MgmtManifestBase manifest, string applicationId)
        {
            // A new id is made for every task, so each task downloads into its own folder.
            id = Guid.NewGuid();
            context = new StateBag();

            // Init reads the id, so the id has to be set before Init is called.
            Init(manifest, applicationId);
        }

        /// <summary>
        /// Gets the context data
        /// </summary>
        /// <param name="key">The context key.</param>
        /// <returns>The value of the context key.</returns>
        public object this[string key]
        {
            get { return context[key]; }
            set { context[key] = value; }
        }

        /// <summary>
        /// Gets the task synchronization object.
        /// </summary>
        public object SyncRoot
        {
            get { return syncRoot; }
        }

        /// <summary>
        /// Gets the local location to store the downloaded files
        /// </summary>
        public string DownloadFilesBase
        {
            get { return downloadFilesBase; }
        }

        /// <summary>
        /// Gets the state of the process.
        /// </summary>
        public UpdaterTaskState State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Gets the manifest.
        /// </summary>
        public MgmtManifestBase Manifest
        {
            get { return manifest; }
        }

        /// <summary>
        /// Gets the application id.
        /// </summary>
        public string ApplicationId { get; set; }

        /// <summary>
        /// Builds the download folder as BaseDir\downloader\ApplicationId\TaskId, for example
        /// C:\App\downloader\App1\{guid}. Launcher.ValidateDownload rebuilds this same path, so
        /// both have to be changed together.
        /// </summary>
        public void Init(MgmtManifestBase manifest, string applicationId)
        {
            this.manifest = manifest;
            this.ApplicationId = applicationId;
            this.downloadFilesBase = Path.Combine(MgmtFactory.MgmtAppConfiguration.BaseDir, "downloader");
            this.downloadFilesBase = Path.Combine(this.downloadFilesBase, ApplicationId);
            this.downloadFilesBase = Path.Combine(this.downloadFilesBase, id.ToString());
        }

        /// <summary>
        /// Gets the task id.
        /// </summary>
        public Guid TaskId
        {
            get { return id; }
        }

        #region Constructors

        /// <summary>
        /// The Deserialization ctor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.LinkDemand)]
        protected UpdaterTask(SerializationInfo info, StreamingContext context)
        {
            // The key strings must match GetObjectData exactly, or tasks saved by earlier runs can
            // no longer be read back.
            this.manifest = (MgmtManifestBase)info.GetValue("_manifest", typeof(MgmtManifestBase));
            this.state = (UpdaterTaskState)info.GetValue("_state", typeof(UpdaterTaskState));
            this.id = (Guid)info.GetValue("_id", typeof(Guid));
            this.ApplicationId = (string)info.GetValue("ApplicationId", typeof(string));
            this.context = (StateBag)info.GetValue("_context", typeof(StateBag));
            this.downloadFilesBase = (string)info.GetValue("_donwnloadFilesBase", typeof(string));
        }

        /// <summary>
        /// The ISerializable implementation
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Every field except syncRoot is saved here, so a pending task can be restored after a
            // restart.
            info.AddValue("_manifest", this.manifest);
            info.AddValue("_state", this.state);
            info.AddValue("_id", this.id);
            info.AddValue("ApplicationId", this.ApplicationId);
            info.AddValue("_context", this.context);
            info.AddValue("_donwnloadFilesBase", this.downloadFilesBase);
        }

        #endregion
    }
}
