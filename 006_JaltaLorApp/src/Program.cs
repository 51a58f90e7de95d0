using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PluginInterface;
using MELMENEX.jaltaLor.ProductDatabase;
using MELMENEX.jaltaLor.UIJaltaLor;

namespace JaltaLorApp
{
    /// <summary>
    /// The start: the host in ETS ("ets", the default) or PowerProject ("pp") mode, the project
    /// made from the product database, the plug-ins from the UIPlugins folder, and the main window.
    /// Closing the window hands the device image to the host and ends the host session.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            bool isETS = args.Length == 0 || !args[0].Equals("pp", StringComparison.OrdinalIgnoreCase);
            System.Windows.Forms.Application.Run(Start(isETS));
        }

        public static MainForm Start(bool isETS)
        {
            HostApplication host = new HostApplication(isETS, Path.Combine(Utility.CurrentDirectory, "HostProject.xml"));
            Project.HostApplication = isETS ? (IHostApplication)new GeneralLogicETSHostApplication(host) : new GeneralLogicPPHostApplication(host);
            Project.IsETS = isETS;
            Project.AddressLevel = host.AddressLevel;
            Project project = new Project(new InitialTypes()) { OuterDevice = host.OuterDevice };
            MainForm mainForm = new MainForm(project, LoadPlugins());
            mainForm.FormClosed += delegate
            {
                Project.HostApplication.SaveBlob(project.GetImage());
                Project.HostApplication.Exit();
            };
            return mainForm;
        }

        /// <summary>
        /// The public plug-in types of the assemblies in the UIPlugins folder, made; the views
        /// (IPluginDialog) first.
        /// </summary>
        private static object[] LoadPlugins()
        {
            List<object> plugins = new List<object>();
            string folder = Path.Combine(Utility.CurrentDirectory, JaltaLorSubDirectories.UIPlugins);
            if (!Directory.Exists(folder))
                return plugins.ToArray();
            List<Type> types = new List<Type>();
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                    continue; // a native library of a plug-in
                }
                foreach (Type type in assembly.GetExportedTypes())
                {
                    if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null
                        && (typeof(IPluginDialog).IsAssignableFrom(type) || typeof(IPluginMenu).IsAssignableFrom(type) || typeof(IPluginToolbar).IsAssignableFrom(type)))
                        types.Add(type);
                }
            }
            types.Sort((a, b) => typeof(IPluginDialog).IsAssignableFrom(b).CompareTo(typeof(IPluginDialog).IsAssignableFrom(a)));
            foreach (Type type in types)
                plugins.Add(Activator.CreateInstance(type));
            return plugins.ToArray();
        }
    }
}
