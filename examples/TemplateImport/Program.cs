using System;
using System.IO;
using System.Windows.Forms;
using MELMENEX.jaltaLor.UIJaltaLor;

namespace TemplateImportExample
{
    /// <summary>
    /// Shows the template import dialog and prints the choice it was closed with.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            StringResources.AssemblyName = typeof(TemplateImport).Assembly.Location;
            StringResources.RootName = Path.GetFileNameWithoutExtension(StringResources.AssemblyName);
            TemplateImport dialog = new TemplateImport();
            DialogResult result = dialog.ShowDialog();
            Console.WriteLine("{0}: ImportWithAddress = {1}", result, dialog.ImportWithAddress);
        }
    }
}
