/*
 * Deserializes the main manifest XML from a file path when constructed, and exposes its id and its
 * included manifest entries.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using melmenex.uab.Xsd.MainManifest;

namespace melmenex.uab
{
    /// <summary>
    /// The server's main manifest: the update manifests it includes.
    /// </summary>
    [Serializable]
    public class MgmtMainManifest : MgmtManifestBase
    {
        private readonly MainManifest mainManifest;

        public MgmtMainManifest(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                // The reader is closed once the document is read; a missing or malformed file
                // throws from the constructor.
                this.mainManifest = (MainManifest)new XmlSerializer(typeof(MainManifest)).Deserialize(reader);
            }
        }

        public override string ManifestId
        {
            get { return Convert.ToString(mainManifest.id); }
        }

        public manifest[] IncludedManifests
        {
            // A main manifest with no manifests element gives an empty array, so callers can loop
            // without a null check.
            get { return mainManifest.manifests == null ? new manifest[0] : mainManifest.manifests; }
        }
    }
}
