/*
 * Looks up product database texts by resource ID through one shared ResourceManager. The manager
 * is made on the first lookup from RootName and the assembly at AssemblyName, so both must be set
 * before LoadString is first called.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Resources;

namespace MELMENEX.jaltaLor.ProductData
{
    /// <summary>
    /// Loads the product database's texts. The product database sets RootName and AssemblyName
    /// when it is initialized.
    /// </summary>
    public static class PDBStringResources
    {
        static ResourceManager _rm = null;
        static string assemblyName;

        public static string RootName { get; set; }

        public static string AssemblyName
        {
            get { return assemblyName; }
            set
            {
                // A different assembly name drops the cached manager, so the next lookup reloads
                // it; the first assignment, the same name again, or a new RootName keeps it.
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
                _rm = new ResourceManager(RootName, Assembly.LoadFrom(AssemblyName));
            }
            try
            {
                return _rm.GetString(resourceID);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                // The exception is logged to the trace listeners and rethrown, so callers still
                // see the failure.
                throw;
            }
        }
    }
}
