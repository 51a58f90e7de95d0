namespace melmenex.uab.Xsd.AppInfoConfiguration
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum sectionType
    {

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Microsoft.ApplicationBlocks.ApplicationUpdater.AppStart.ApplicationInfoHandler,Microsoft.ApplicationBlocks.ApplicationInfo")]
        MicrosoftApplicationBlocksApplicationUpdaterAppStartApplicationInfoHandlerMicrosoftApplicationBlocksApplicationInfo,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum sectionName
    {
        /// <remarks/>
        appInfo,
    }
}
