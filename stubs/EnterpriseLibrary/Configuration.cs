// Stand-in for the four Enterprise Library configuration types that the updater block (001) names:
// plain System.Configuration subclasses and attributes, written from their callers.
using System;
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>A configuration section.</summary>
    public class SerializableConfigurationSection : ConfigurationSection
    {
    }

    /// <summary>A collection of named configuration elements, keyed by their "name" attribute.</summary>
    public class NameTypeConfigurationElementCollection<T> : ConfigurationElementCollection
        where T : ConfigurationElement, new()
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return element.ElementInformation.Properties["name"] == null ? element.GetHashCode() : element.ElementInformation.Properties["name"].Value;
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder
{
    /// <summary>Names the factory that builds instances of the marked type.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class CustomFactoryAttribute : Attribute
    {
        public CustomFactoryAttribute(Type factoryType)
        {
            FactoryType = factoryType;
        }

        public Type FactoryType { get; private set; }
    }

    /// <summary>Names the type that maps configuration names for the marked type.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class ConfigurationNameMapperAttribute : Attribute
    {
        public ConfigurationNameMapperAttribute(Type nameMapperType)
        {
            NameMapperType = nameMapperType;
        }

        public Type NameMapperType { get; private set; }
    }
}
