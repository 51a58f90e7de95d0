namespace melmenex.uab.Xsd.AppConfiguration
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum sectionType
    {

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Microsoft.ApplicationBlocks.ApplicationUpdater.AppStart.ConfigSectionHandler,AppStart")]
        MicrosoftApplicationBlocksApplicationUpdaterAppStartConfigSectionHandlerAppStart,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Microsoft.ApplicationBlocks.ApplicationUpdater.UpdaterSectionHandler,Microsoft.ApplicationBlocks.ApplicationUpdater")]
        MicrosoftApplicationBlocksApplicationUpdaterUpdaterSectionHandlerMicrosoftApplicationBlocksApplicationUpdater,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum sectionName
    {

        /// <remarks/>
        appUpdater,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum pollingType
    {

        /// <remarks/>
        ExtendedFormat,
    }
}
