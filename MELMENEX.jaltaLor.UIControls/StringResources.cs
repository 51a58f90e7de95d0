/*
 * Loads localized strings from one assembly's resources through a shared ResourceManager that is
 * created lazily. AssemblyName and RootName must be set before the first LoadString. Changing
 * AssemblyName to a different path discards the cached manager so the next call rebuilds it;
 * changing RootName alone does not.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Reflection;

namespace MELMENEX.jaltaLor.UIControls
{
	public static class StringResources
	{
        static ResourceManager _rm = null;
        static string assemblyName;
        static string rootName;

        public static string RootName
        {
            get { return rootName; }
            set { rootName = value; }
        }

        public static string AssemblyName
        {
            get { return assemblyName; }
            set
            {
                if ((assemblyName != null) && (!assemblyName.Equals(value)))
                {
                    _rm = null;
                }
                assemblyName = value;
            }
        }

        public static string LoadString(string resourceID)
        {
            if (_rm == null)
            {
                try
                {
                    // Assembly.LoadFrom uses the stored path, and RootName is the base name of the
                    // resource set.
                    _rm = new ResourceManager(RootName, Assembly.LoadFrom(AssemblyName));
                }
                catch (MissingManifestResourceException mmr)
                {
                    throw new MissingManifestResourceException(mmr.Message, mmr.InnerException);
                }
                catch (ArgumentNullException an)
                {
                    throw new ArgumentNullException(an.ParamName, an.Message);
                }
            }
            try
            {
                // Lookup errors are written to the trace and then passed on to the caller.
                return _rm.GetString(resourceID);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                throw e;
            }
        }
	}
}
