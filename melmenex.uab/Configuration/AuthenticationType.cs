using System.Configuration;

namespace melmenex.uab.Configuration
{
    /// <summary>
    /// Authentication options for NtlmDownloader
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// Windows Authentication
        /// </summary>
        Integrated,
        /// <summary>
        /// HTTP Basic Authentication
        /// </summary>
        Basic,
        /// <summary>
        /// Anonymous / Forms Authentication
        /// </summary>
        Anonymous
    }
}
