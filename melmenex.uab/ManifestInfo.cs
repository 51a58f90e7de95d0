using System;

namespace melmenex.uab
{
    /// <summary>
    /// An update on offer as the user sees it, and the state of its download and activation; of
    /// its location, size and link the updater keeps none.
    /// </summary>
    [Serializable]
    public class ManifestInfo
    {
        public ManifestInfo(string manifestId, string location, string fileSize, string link)
        {
            ManifestId = manifestId;
        }

        public string ManifestId { get; private set; }
        public UpdateState UpdateState { get; set; }
    }
}
