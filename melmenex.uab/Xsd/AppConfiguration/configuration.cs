/*
 * Classes that XmlSerializer maps onto the configuration XML. Each public field becomes a child
 * element of the same name and each XmlAttribute field an attribute, so the nesting reads
 * configuration, appUpdater, UpdaterConfiguration, then downloader and application, with client
 * and server under application. An element or attribute absent from the file leaves its field
 * null.
 */
using System;
using System.Xml.Serialization;

namespace melmenex.uab.Xsd.AppConfiguration
{
    /// <summary>
    /// AppConfiguration.xml: the updater's downloader, the application's id, the client's folders and
    /// the server's path to the main manifest.
    /// </summary>
    [Serializable]
    [XmlRoot("configuration")]
    public class configuration
    {
        public configurationAppUpdater appUpdater;
    }

    [Serializable]
    public class configurationAppUpdater
    {
        /// <summary>
        /// Element names match field names exactly, case included, so this element is
        /// UpdaterConfiguration while its parent is appUpdater.
        /// </summary>
        public configurationAppUpdaterUpdaterConfiguration UpdaterConfiguration;
    }

    [Serializable]
    public class configurationAppUpdaterUpdaterConfiguration
    {
        public configurationDownloader downloader;
        public configurationApplication application;
    }

    [Serializable]
    public class configurationDownloader
    {
        [XmlAttribute]
        public string type;
    }

    [Serializable]
    public class configurationApplication
    {
        [XmlAttribute]
        public string applicationId;
        public configurationApplicationClient client;
        public configurationApplicationServer server;
    }

    [Serializable]
    public class configurationApplicationClient
    {
        [XmlAttribute]
        public string baseDir;
        [XmlAttribute]
        public string tempDir;
    }

    [Serializable]
    public class configurationApplicationServer
    {
        [XmlAttribute]
        public string xmlServerPath;
        [XmlAttribute]
        public string xmlFileDir;
    }
}
