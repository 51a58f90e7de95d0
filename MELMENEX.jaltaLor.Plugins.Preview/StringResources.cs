/*
 * Loads localized strings from the resources of an assembly given by path. RootName and
 * AssemblyName must be set before the first LoadString, which builds a ResourceManager from them
 * once and caches it. Changing AssemblyName to a different path drops the cache, so the next
 * lookup rebuilds it.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Diagnostics;

namespace MELMENEX.jaltaLor.Plugins.Preview
{
    /// <summary>
    /// Principle of usage:
    ///  StringResources.RootName = "MyPlugin.MELMENEX.jaltaLor.PluginPreview";
    ///  StringResources.AssemblyName = Directory.GetFiles(@"c:\temp", RootName + "*.dll")[0];
    /// </summary>
    public static class StringResources
    {
        private static ResourceManager _rm = null;

        private static string assemblyName;
        public static string RootName
        {
            get { return StringResources.rootName; }
            set { StringResources.rootName = value; }
        }
        private static string rootName;

        public static string AssemblyName
        {
            get { return assemblyName; }
            set 
            {
                if (assemblyName != null)
                { // Destroys and therefore forces recreation of _rm
                    // Setting the same path again, or changing only RootName, keeps the cached
                    // manager.
                    if (!assemblyName.Equals(value)) _rm = null;
                } // else // First initialization of assemblyName
                StringResources.assemblyName = value;
            }
        }

        public static string LoadString(string resourceID)
        {
            if (_rm == null)
            {
                try
                {
                    // A null assembly path or root name surfaces here as ArgumentNullException,
                    // rethrown with the same parameter name and message.
                    _rm = new ResourceManager(StringResources.RootName, Assembly.LoadFrom(StringResources.assemblyName));
                }
                catch (MissingManifestResourceException ex)
                {
                    throw new MissingManifestResourceException(ex.Message, ex.InnerException);
                }
                catch (ArgumentNullException ex)
                {
                    throw new ArgumentNullException(ex.ParamName, ex.Message);
                }
            }

            try
            {
                // The ID is the resource key; GetString returns null when the key is absent from
                // the resources.
                return _rm.GetString(resourceID);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                throw ex;
            }
        }

    }
}
