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
        private static Project project;

        [STAThread]
        public static void Main(string[] args)
        {
            bool isETS = args.Length == 0 || !args[0].Equals("pp", StringComparison.OrdinalIgnoreCase);
            System.Windows.Forms.Application.Run(Start(isETS));
        }

        public static MainForm Start(bool isETS)
        {
            project = OpenProject(isETS);
            MainForm mainForm = new MainForm(project, LoadPlugins());
            mainForm.FormClosed += new FormClosedEventHandler(MainForm_FormClosed);
            return mainForm;
        }

        /// <summary>
        /// The host in ETS or PowerProject mode, and the project made from the product database in it.
        /// </summary>
        public static Project OpenProject(bool isETS)
        {
            HostApplication host = new HostApplication(Path.Combine(Utility.CurrentDirectory, "HostProject.xml"));
            Project.HostApplication = isETS ? (IHostApplication)new GeneralLogicETSHostApplication(host) : new GeneralLogicPPHostApplication(host);
            Project.IsETS = isETS;
            Project.AddressLevel = host.AddressLevel;
            return new Project(new InitialTypes()) { OuterDevice = host.OuterDevice };
        }

        private static void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Project.HostApplication.SaveBlob(project.GetImage());
            Project.HostApplication.Exit();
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
            List<Type> dialogs = new List<Type>(), others = new List<Type>();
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
                    if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                        continue;
                    if (typeof(IPluginDialog).IsAssignableFrom(type))
                        dialogs.Add(type);
                    else if (typeof(IPluginMenu).IsAssignableFrom(type) || typeof(IPluginToolbar).IsAssignableFrom(type))
                        others.Add(type);
                }
            }
            dialogs.AddRange(others);
            foreach (Type type in dialogs)
            {
                plugins.Add(Activator.CreateInstance(type));
            }
            return plugins.ToArray();
        }
    }
}
