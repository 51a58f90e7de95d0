using System.Resources;

namespace melmenex.uab
{
    /// <summary>
    /// The updater's messages, from its string table, formatted with their arguments.
    /// </summary>
    public class Resource
    {
        public enum MessageKey
        {
            DownloadError,
            ActivationPausedMessage
        }

        public static readonly Resource ResourceManager = new Resource();

        private readonly ResourceManager resources = new ResourceManager("melmenex.uab.Resource", typeof(Resource).Assembly);

        public string this[MessageKey key, params object[] args]
        {
            get { return string.Format(resources.GetString(key.ToString()), args); }
        }
    }
}
