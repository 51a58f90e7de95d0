/*
 * Builds one ResourceManager lazily from a resource root name and an assembly file path held in
 * static properties, then returns strings looked up by key through it. RootName and AssemblyName
 * must be set before the first LoadString call. Changing AssemblyName to a different value drops
 * the cached manager so the next call reloads it, but changing RootName alone does not.
 */
using System;
using System.Data;
using System.Resources;
using System.Reflection;
using System.Diagnostics;



namespace MELMENEX.jaltaLor.UIJaltaLor
{
    public static class StringResources
    {
        // Resource loading related fields

        private static ResourceManager	_rm;
        private static string           assemblyName;
        private static string           rootName;

        #region private Members

        public static string RootName
        {
            get { return rootName; }
            set { rootName = value; }
        }

        #endregion



        #region public Members

        public static string AssemblyName
        {
            get { return assemblyName; }
            set
            {
                // Assigning the same name again keeps the cached manager.
                if (assemblyName != null)
                    if (!assemblyName.Equals(value))
                        _rm = null;

                assemblyName = value;
            }
        }

        /// <summary>
        /// Loads a localized string from the resource assembly.
        /// </summary>
        /// <param name="resourceID">Represents the key for the string property.</param>
        /// <returns>Returns the string representation of the key.</returns>
        public static string LoadString(string resourceID)
        {
            // If construction throws, _rm stays null and the next call tries again.
            if (_rm == null)
            {
                try
                {
                    _rm = new System.Resources.ResourceManager(StringResources.RootName, Assembly.LoadFrom(StringResources.AssemblyName));
                }
                catch (MissingManifestResourceException e)
                {
                    throw new MissingManifestResourceException(e.Message, e.InnerException);
                }
                catch (ArgumentNullException e1)
                {
                    throw new ArgumentNullException(e1.ParamName, e1.Message);
                }
            }
            try
            {
                // A key absent from the resources yields null rather than an exception.
                return _rm.GetString(resourceID);
            }
            catch (Exception e)
            {
                // The message is traced before the exception propagates to the caller.
                Trace.WriteLine(e.Message);
                throw e;
            }
   
        }


        #endregion

    }
}
