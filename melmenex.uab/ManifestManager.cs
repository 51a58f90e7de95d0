/*
 * CommitUpdate appends an id only after checking that it is not there yet, and IsCommitted reads
 * the whole file for an exact line match.
 */
using System.IO;

namespace melmenex.uab
{
    /// <summary>
    /// Keeps the ids of the applied manifests in BaseDir/applied.txt; a check leaves them out.
    /// </summary>
    public class ManifestManager
    {
        private static string AppliedFile
        {
            get { return Path.Combine(MgmtFactory.MgmtAppConfiguration.BaseDir, "applied.txt"); }
        }

        public ManifestManager()
        {
        }

        public void CommitUpdate(MgmtManifestBase manifest)
        {
            if (!IsCommitted(manifest))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(AppliedFile));
                File.AppendAllText(AppliedFile, manifest.ManifestId + "\n");
            }
        }

        public bool IsCommitted(MgmtManifestBase manifest)
        {
            return File.Exists(AppliedFile) && System.Array.IndexOf(File.ReadAllLines(AppliedFile), manifest.ManifestId) >= 0;
        }
    }
}
