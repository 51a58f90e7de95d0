using System;

namespace melmenex.uab
{
    /// <summary>
    /// An update on offer as the user sees it, and the state of its download and activation.
    /// </summary>
    [Serializable]
    public class ManifestInfo
    {
        public ManifestInfo(string manifestId, string location, string fileSize, string link)
        {
            ManifestId = manifestId;
            Location = location;
            FileSize = fileSize;
            Link = link;
        }

        public string ManifestId { get; private set; }
        public string Location { get; private set; }
        public string FileSize { get; private set; }
        public string Link { get; private set; }
        public UpdateState UpdateState { get; set; }
    }
}
