/*
 * An abstract manifest base that gives each manifest an Apply flag and identity by ManifestId.
 * Equals also matches the generated MainManifest and Manifest types by their id. The hash parses
 * ManifestId as a Guid, so ids must be Guid strings.
 */
using System;
using System.Security.Permissions;

using melmenex.uab.Xsd.Manifest;
using melmenex.uab.Xsd.MainManifest;

namespace melmenex.uab
{
    [Serializable]
    public abstract class MgmtManifestBase : MgmtBase
    {
        protected Configuration.ActivationProcessorProviderDataCollection activationProcessorsConfigInformation;

        #region Methods

        public abstract string ManifestId
        {
            get; 
        }

        /// <summary>
        /// Set by Launcher.DoDownloadUpdates to mark whether this manifest takes part in the next
        /// download.
        /// </summary>
        public bool Apply { get; set; }

        public virtual Configuration.ActivationProcessorProviderDataCollection ActivationProcessors
        { get { return null; } }

        public virtual FilesCollection Files
        { get { return new FilesCollection(null); } }

        public virtual string ApplicationLocation
        { get { return string.Empty; } }

        /// <summary>
        /// Any other type, including null, is never equal. Matching uses culture-sensitive
        /// string.CompareTo on the id text.
        /// </summary>
        public override bool Equals(object obj)
        {
            string str = null;

            //If parameter cannot be cast to Manifest return false.
            if (obj is MgmtManifestBase)
                str = ((MgmtManifestBase) obj).ManifestId;
            else if (obj is MainManifest)
                str = Convert.ToString(((MainManifest) obj).id);
            else if (obj is Manifest)
                str = Convert.ToString(((Manifest) obj).id);
            else
                return false;

            return (ManifestId.CompareTo(str) == 0);
        }

        /// <summary>
        /// Throws a FormatException if ManifestId is not a valid Guid string.
        /// </summary>
        public override int GetHashCode()
        {
            return new System.Guid(this.ManifestId).GetHashCode();
        }

        #endregion

        #region Constructors

        protected MgmtManifestBase()
        {}


        #endregion
    }
}
