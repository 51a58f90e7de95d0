/*
 * Wraps a manifest's file array with a count and an indexer.
 */
using System;
using melmenex.uab.Xsd.Manifest;

namespace melmenex.uab
{
    /// <summary>
    /// The files of a manifest.
    /// </summary>
    [Serializable]
    public class FilesCollection
    {
        private readonly manifestFile[] files;

        public FilesCollection(manifestFile[] files)
        {
            // A null array becomes empty, so Count is 0 and loops over the files run zero times.
            this.files = files == null ? new manifestFile[0] : files;
        }

        public int Count
        {
            get { return files.Length; }
        }

        public manifestFile this[int index]
        {
            get { return files[index]; }
        }
    }
}
