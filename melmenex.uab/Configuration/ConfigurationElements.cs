/*
 * Holds configuration types the updater reads: an element keyed by name for the downloader, the
 * list type for a manifest's activation tasks and the path of the configuration file, plus empty
 * types in two namespaces.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace melmenex.uab.Configuration
{
    public class ServiceSettings : ConfigurationElement { }

    public class ManifestManagerSettings : ConfigurationElement { }

    public class DownloaderProviderData : ConfigurationElement
    {
        /// <summary>
        /// The name attribute is the element's key and is required, so configuration loading
        /// rejects an element without it.
        /// </summary>
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }
    }

    /// <summary>
    /// The activation tasks of a manifest.
    /// </summary>
    [Serializable]
    public class ActivationProcessorProviderDataCollection : List<ActivationProcessorProviderData> { }

    /// <summary>
    /// The configuration file the updater reads.
    /// </summary>
    public static class UpdaterConfigurationView
    {
        public static string AppConfigurationFile { get; set; }
    }
}

namespace melmenex.uab.Utilities
{
    public class DownloaderCustomFactory { }

    public class DownloaderProviderDataRetriever { }
}
