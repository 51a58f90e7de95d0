/*
 * Wraps the native preview.dll behind IPluginPreview. Each interface method forwards to the
 * matching exported function, traces or logs the call, and logs any exception. Init,
 * SetWindowParent and Exit rethrow that exception, while Draw swallows it so a failing paint never
 * reaches the caller. The version comes from the DLL file's own version resource. The exports take
 * no handle or instance, so every Preview object drives the same native state.
 */
using System;
using System.Runtime.InteropServices;
using MELMENEX.jaltaLor.PluginInterface;
using MELMENEX.jaltaLor.GeneralLogic;
using System.IO;
using System.Diagnostics;

namespace MELMENEX.jaltaLor.Plugins.Preview
{
    internal class Preview : IPluginPreview
    {
        #region Public interface of preview.dll

        [DllImport("preview.dll")]
        public static extern bool Init(IntPtr hWnd);

        [DllImport("preview.dll")]
        public static extern bool SetWindowParent(IntPtr hWnd);

        /// <summary>
        /// imageSize is the byte length of image; the managed Draw below fills it from
        /// image.Length.
        /// </summary>
        [DllImport("preview.dll")]
        public static extern void Draw(IntPtr hdc, byte[] image, uint imageSize, uint imageVersion, int channel);

        [DllImport("preview.dll")]
        public static extern void Exit();

        #endregion

        #region IPluginPreview Members

        Version IPluginPreview.Version
        {
            get
            {
                // The path is the current directory, then the UIPlugins subdirectory, then
                // preview.dll, so the version describes the DLL installed there.
                string fileName = Path.Combine(Path.Combine(Utility.CurrentDirectory, JaltaLorSubDirectories.UIPlugins), ((IPluginPreview)this).Name);
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(fileName);
                Version result;
                // An empty or missing file version yields Version(), which is 0.0, because the
                // string constructor would throw on an empty string.
                if (String.IsNullOrEmpty(version.FileVersion))
                {
                    result = new Version();
                }
                else
                {
                    string adaptedFileVersion = version.FileVersion.Replace(",", ".");
                    result = new Version(adaptedFileVersion);
                }
                return result;
            }
        }

        string IPluginPreview.Name
        {
            get { return "preview.dll"; }
        }

        bool IPluginPreview.Init(IntPtr hWnd)
        {
            try
            {
                bool ret = Init(hWnd);
                Trace.WriteLine(String.Format("IPluginPreview.Init({0}) returns {1}", hWnd, ret));
                return ret;
            }
            catch (Exception ex)
            {
                Logging.WriteLine(ex);
                throw;
            }
        }

        void IPluginPreview.SetWindowParent(IntPtr hWnd)
        {
            try
            {
                Logging.WriteLineStartTime("{82D6EF16-D77F-4c73-94BB-F86568709A8D}SettingParentWindow.");
                SetWindowParent(hWnd);
                Logging.WriteLine("{6F441670-E6FD-4627-B7EC-E36743077EE2}Parent window set.", 500);
            }
            catch (Exception ex)
            {
                Logging.WriteLine(ex);
                throw;
            }
        }

        void IPluginPreview.Draw(IntPtr hDC, byte[] image, uint imageVersion, int channel)
        {
            Trace.WriteLine(String.Format("IPluginPreview.Draw({0}, image, {1}, {2})", hDC, imageVersion, channel));
            try
            {
                Logging.WriteLineStartTime("{3A848375-E514-4f25-AE25-7D184AA3E8F5}Drawing preview.");
                // A null image fails on image.Length inside the try and, like any native failure,
                // is only logged.
                Draw(hDC, image, (uint)image.Length, imageVersion, channel);
                Logging.WriteLine("{D57B8648-4A60-435e-B83A-34ACE019E600}Preview drawn.", 500);
            }
            catch (Exception ex)
            {
                Logging.WriteLine(ex);
            }
        }

        void IPluginPreview.Exit()
        {
            try
            {
                Trace.WriteLine("IPluginPreview.Exit()");
                Logging.WriteLineStartTime("{A66526EA-7AF7-4365-B9AD-1687392C0E52}Calling Exit() of preview.dll.");
                Exit();
                Logging.WriteLineStartTime("{C6B9A0C1-C45F-472a-89AA-9304D69C37FE}Exit() of preview.dll done.");
            }
            catch (Exception ex)
            {
                Logging.WriteLine(ex);
                throw;
            }
        }

        #endregion
    }
}
