using System;
using System.Xml.Serialization;

using melmenex.uab.Xsd.Manifest;

namespace melmenex.uab.Configuration
{
    /// <summary>
    /// Object containing the proccesor provider data information
    /// </summary>
    public class ActivationProcessorProviderData
    {
        /// <summary>
        /// Every property reads from the manifest task element; a null config makes the config
        /// properties throw.
        /// </summary>
        private task data;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationProcessorProviderData"/> class.
        /// </summary>
        /// <param name="data">The task data.</param>
        public ActivationProcessorProviderData(task data)
        {
            this.data = data;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationProcessorProviderData"/> class with a name and the task data.
        /// </summary>
        /// <param name="name">The name of the object.</param>
        /// <param name="data">The task data.</param>
        public ActivationProcessorProviderData(string name, task data)
        {
            // The name is not stored anywhere.
            this.data = data;
        }


        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        [XmlAttribute("type")]
        public string TypeName
        {
            get { return data.type; }
        }

        public string InstallType
        {
            // These call ToString on the config values, so a missing value throws
            // NullReferenceException.
            get { return data.config.installType.ToString(); }
        }

        public string PackagePath
        {
            get { return data.config.packagePath.ToString(); }
        }

        public string PropertyValues
        {
            get { return data.config.propertyValues.ToString(); }
        }

        public string UiLevel
        {
            get { return data.config.uiLevel.ToString(); }
        }

        public task Data
        {
            get 
            {
                return this.data;
            }
        }

        /// <summary>
        /// Gets the xml attributes populated in the configuration file.
        /// </summary>
        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttributes
        {
            get
            {
                // Always returns null, so no extra attributes are written or kept.
                return null;
            }
        }
    }
}
