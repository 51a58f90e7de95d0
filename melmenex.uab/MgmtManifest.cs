/*
 * Deserializes an update manifest XML when constructed, and exposes its id, its files and its
 * activation tasks as configuration data, along with the folder the file came from so that file
 * sources can be located.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using melmenex.uab.Configuration;
using melmenex.uab.Xsd.Manifest;

namespace melmenex.uab
{
    /// <summary>
    /// An update manifest read from the server, with the folder it was read from.
    /// </summary>
    [Serializable]
    public class MgmtManifest : MgmtManifestBase
    {
        private readonly Manifest manifest;
        private readonly string serverLocation;

        public MgmtManifest(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                this.manifest = (Manifest)new XmlSerializer(typeof(Manifest)).Deserialize(reader);
            }
            // The folder is taken from the full path, so a relative path is resolved against the
            // current directory when the manifest is read.
            this.serverLocation = Path.GetDirectoryName(Path.GetFullPath(path));
        }

        public override string ManifestId
        {
            get { return Convert.ToString(manifest.id); }
        }

        /// <summary>
        /// The server folder the manifest's file sources are relative to.
        /// </summary>
        public string ServerLocation
        {
            get { return serverLocation; }
        }

        public override FilesCollection Files
        {
            // Each call wraps the manifest's array in a new collection; a manifest with no files
            // gives Count 0.
            get { return new FilesCollection(manifest.files); }
        }

        public override ActivationProcessorProviderDataCollection ActivationProcessors
        {
            get
            {
                // A new list is built on each call, with one entry per task in manifest order,
                // which is the order in which ActivationManager prepares and runs them; a manifest
                // with no tasks gives an empty list.
                ActivationProcessorProviderDataCollection processors = new ActivationProcessorProviderDataCollection();
                if (manifest.tasks != null)
                {
                    foreach (task t in manifest.tasks)
                    {
                        processors.Add(new ActivationProcessorProviderData(t));
                    }
                }
                return processors;
            }
        }
    }
}
