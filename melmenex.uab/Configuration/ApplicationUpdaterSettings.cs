using System;
using System.Configuration;

using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace melmenex.uab.Configuration
{
    /// <summary>
    /// Represents the structure of the configuration file.
    /// </summary>
    public class ApplicationUpdaterSettings : SerializableConfigurationSection
    {
        /// <summary>
        /// These names are the XML attribute and element names read from the configuration section,
        /// so renaming one changes the file format.
        /// </summary>
        private const string basePathProperty = "basePath";
        private const string applicationIdProperty = "applicationId";
        private const string manifestUriProperty = "manifestUri";
        private const string serviceProperty = "service";
        private const string downloadersProperty = "downloaders";
        private const string manifestManagerProperty = "manifestManager";
        private const string defaultDownloaderProviderNameProperty = "defaultDownloader";

        /// <summary>
        /// Returns the DefaultDownloaderProviderName by calling the overloaded operator on the property defaultDownloader.
        /// </summary>
        [ConfigurationProperty(defaultDownloaderProviderNameProperty, IsRequired = true)]
        public string DefaultDownloaderProviderName
        {
            // Required by the section, so loading fails when the attribute is absent; the value
            // should match a name in the downloaders collection.
            get { return (string)this[defaultDownloaderProviderNameProperty]; }

            set { this[defaultDownloaderProviderNameProperty] = value; }
        }

        /// <summary>
        /// Returns the BasePath path by calling the overloaded operator on the property basePath.
        /// </summary>
        [ConfigurationProperty(basePathProperty, IsRequired = false)]
        public string BasePath
        {
            // Optional, so this may be null when the attribute is not set.
            get { return (string)this[basePathProperty]; }

            set { this[basePathProperty] = value; }
        }

        /// <summary>
        /// Returns the application Id by calling the overloaded operator on the property applicationId.
        /// </summary>
        [ConfigurationProperty(applicationIdProperty, IsRequired = true)]
        public string ApplicationId
        {
            get { return (string)this[applicationIdProperty]; }

            set { this[applicationIdProperty] = value; }
        }

        /// <summary>
        /// Returns the manifestUri path by calling the overloaded operator on the property manifestUri.
        /// </summary>
        [ConfigurationProperty(manifestUriProperty, IsRequired = true)]
        public string ManifestUri
        {
            get { return (string)this[manifestUriProperty]; }

            set { this[manifestUriProperty] = value; }
        }

        /// <summary>
        /// Returns the service by calling the overloaded operator on the property service.
        /// </summary>
        [ConfigurationProperty(serviceProperty, IsRequired = false)]
        public ServiceSettings Service
        {
            // Optional element; the configuration system supplies an element with default values
            // when it is not present.
            get { return (ServiceSettings)this[serviceProperty]; }

            set { this[serviceProperty] = value; }
        }

        /// <summary>
        /// Returns the downloaders by calling the overloaded operator on the property downloaders.
        /// </summary>
        [ConfigurationProperty(downloadersProperty, IsRequired = true, IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(DownloaderProviderData))]
        public NameTypeConfigurationElementCollection<DownloaderProviderData> Downloaders
        {
            // No setter: the collection is filled only from the configuration file, and the
            // downloaders element is required.
            get { return (NameTypeConfigurationElementCollection<DownloaderProviderData>)this[downloadersProperty]; }
        }

        /// <summary>
        /// Returns the ManifestManager by calling the overloaded operator on the property manifestManager.
        /// </summary>
        [ConfigurationProperty(manifestManagerProperty, IsRequired = false)]
        public ManifestManagerSettings ManifestManager
        {
            get { return this[manifestManagerProperty] as ManifestManagerSettings; }

            set { this[manifestManagerProperty] = value; }
        }
    }

}
