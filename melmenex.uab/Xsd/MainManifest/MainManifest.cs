using System;
using System.Xml.Serialization;

namespace melmenex.uab.Xsd.MainManifest
{
    /// <summary>
    /// The server's main manifest (Updates.xml): the update manifests on offer, each with its update
    /// type and file.
    /// </summary>
    [Serializable]
    [XmlRoot("MainManifest")]
    public class MainManifest
    {
        [XmlAttribute]
        public string id;
        [XmlElement("manifest")]
        public manifest[] manifests;
    }

    [Serializable]
    public class manifest
    {
        [XmlAttribute]
        public string manifestId;
        [XmlAttribute]
        public string updateType;
        [XmlAttribute]
        public string location;
        [XmlAttribute]
        public string fileSize;
        [XmlAttribute]
        public string link;
    }
}
