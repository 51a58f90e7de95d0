using System;
using System.IO;
using System.Reflection;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    public static class Utility
    {
        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string CurrentDirectory
        {
            get { return Path.GetDirectoryName(typeof(Utility).Assembly.Location); }
        }
    }

    /// <summary>
    /// The program's subfolders.
    /// </summary>
    public static class JaltaLorSubDirectories
    {
        public const string UIPlugins = "UIPlugins";
    }
}
