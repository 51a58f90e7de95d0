/*
 * XmlSerializer classes for an update manifest. The root Manifest element has an id attribute, a
 * files element wrapping file elements, and an activation element wrapping task elements that are
 * read into tasks. Each task carries a type attribute and a config child whose attributes stay
 * plain strings, and a missing wrapper leaves its array null.
 */
using System;
using System.Xml.Serialization;

namespace melmenex.uab.Xsd.Manifest
{
    /// <summary>
    /// An update manifest: its files with their signatures, and the tasks that install them.
    /// </summary>
    [Serializable]
    [XmlRoot("Manifest")]
    public class Manifest
    {
        [XmlAttribute]
        public string id;
        [XmlArray("files")]
        [XmlArrayItem("file")]
        public manifestFile[] files;
        [XmlArray("activation")]
        [XmlArrayItem("task")]
        public task[] tasks;
    }

    [Serializable]
    public class manifestFile
    {
        [XmlAttribute("source")]
        public string Source { get; set; }
        [XmlAttribute("signature")]
        public string Signature { get; set; }
    }

    [Serializable]
    public class task
    {
        [XmlAttribute]
        public string type;
        public taskConfig config;
    }

    [Serializable]
    public class taskConfig
    {
        [XmlAttribute]
        public string installType;
        [XmlAttribute]
        public string packagePath;
        [XmlAttribute]
        public string propertyValues;
        [XmlAttribute]
        public string uiLevel;
    }
}
