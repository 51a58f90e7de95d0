/*
 * Loads AppConfiguration.xml from the current directory into a static field shared by every
 * instance, but only after its file signature is validated. The first constructor call validates
 * and deserializes the file, and later instances reuse the loaded object. Every getter except
 * AppConfigurationFile and ApplicationLocation reads that object, so an instance must be
 * constructed before they are used. For MainManifestServerUri and ServerDirectory, a ServerPath
 * string in the local machine registry overrides the configured xmlServerPath.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using melmenex.uab.Xsd.AppConfiguration;

namespace melmenex.uab
{
    /// <summary>
    /// Zentrale Verwaltung für Zugriff auf die AppConfiguration.xml
    /// </summary>
    public class MgmtAppConfiguration : MgmtBase
    {
        #region properties private
        /// <summary>
        /// Stays null until a constructor call finishes loading. If validation or deserialization
        /// throws, it remains null and the next construction tries again.
        /// </summary>
        private static configuration AppConfiguration { get;  set; } = null;
        #endregion

        #region constructor/destructor
        /// <summary>
        /// Standard Konstruktor
        /// </summary>
        public MgmtAppConfiguration() 
        {
            // Only the first successful construction pays for validation and parsing. The "as"
            // cast yields null if the result is another type, which leaves the load to be retried.
            if (AppConfiguration == null)
            {
                // Signature prüfen
                if (!Utility.ValidateSignatureOfFile(AppConfigurationFile))
                {
                    // Exception auslösen wenn Überprüfung fehlschlägt.
                    throw new ValidationException(
                       string.Format("Validation of file {0} failed.", AppConfigurationFile));
                }

                // auslesen der Appconfiguration.xml
                XmlSerializer ser = new XmlSerializer(typeof(configuration));
                // The using block closes the file even when Deserialize throws.
                using (StreamReader reader = new StreamReader(AppConfigurationFile))
                {
                    AppConfiguration = ser.Deserialize(reader) as configuration;
                }
            }
        }

        #endregion
        #region private fields
        /// <summary>
        /// Registry subkey under HKEY_LOCAL_MACHINE, opened read-only by TestServerPath.
        /// </summary>
        private static readonly string LocalMachine_SubKey = @"Software\Example Vendor\AutomatedUpdate";
        private static readonly string LocalMachine_Key_TestServerPath = "ServerPath";
 
        /// <summary>
        /// Holds only the file name, which AppConfigurationFile joins with
        /// Utility.CurrentDirectory.
        /// </summary>
        public static readonly string appConfigurationFile = "AppConfiguration.xml";
        #endregion

        #region public properties

        public static string AppConfigurationFile
        {
            get { return Path.Combine(Utility.CurrentDirectory, appConfigurationFile); }
        }
 
        public string DownloaderTypeName
        {
            get { return AppConfiguration.appUpdater.UpdaterConfiguration.downloader.type; }
        }

        public string ApplicationId
        {
            get { return AppConfiguration.appUpdater.UpdaterConfiguration.application.applicationId;  } 
        }

        public string BaseDir
        {
            get
            {
                // Example: with baseDir empty, tempDir "Temp" and current directory C:\App, the
                // result is C:\App\Temp. Path.Combine returns tempDir alone if tempDir is rooted.
                string baseDir = AppConfiguration.appUpdater.UpdaterConfiguration.application.client.baseDir;

                // kein Verzeichnis eingetragen, dann aktuelles Verzeichnis verwenden
                if (string.IsNullOrEmpty(baseDir))
                {
                    baseDir = Utility.CurrentDirectory;
                }

                // Wenn tempDir eingetragen, dann so zum Pfad hinzufügen
                string tempDir = AppConfiguration.appUpdater.UpdaterConfiguration.application.client.tempDir;
                if (!string.IsNullOrEmpty(tempDir))
                {
                    baseDir = Path.Combine(baseDir, AppConfiguration.appUpdater.UpdaterConfiguration.application.client.tempDir);
                }
                return baseDir;
            }
        }

        /// <summary>
        /// Zugriffspfad zu Updates.xml zurückgeben
        /// Evtl. Registry mit Testpfad berücksichtigen
        /// </summary>
        internal Uri MainManifestServerUri
        {
            get
            {
                // The registry test path, if set, takes precedence over the configured
                // xmlServerPath.
                string serverPath = TestServerPath;

                if (serverPath == null)
                    serverPath = AppConfiguration.appUpdater.UpdaterConfiguration.application.server.xmlServerPath;

                string xmlFileDir = AppConfiguration.appUpdater.UpdaterConfiguration.application.server.xmlFileDir;

                // Both parts must be non-empty, otherwise an InvalidOperationException is thrown.
                if (serverPath == null || serverPath.Length == 0 ||
                    xmlFileDir == null || xmlFileDir.Length == 0)
                    throw new InvalidOperationException("{A517DAC4-D7B7-4cd9-B815-7BF2ED46E554}No server path defined.");

                // Example: serverPath C:\Srv and xmlFileDir Upd\Updates.xml give a file URI for
                // C:\Srv\Upd\Updates.xml.
                return new Uri(Path.Combine(serverPath, xmlFileDir));
            }
        }

        /// <summary>
        /// Verzeichnispfad zum Server Verzeichnis zurückgeben
        /// evtl. Registry mit Testpfad berücksichtigen
        /// </summary>
        internal string ServerDirectory
        {
            get
            {
                // Uses the same registry override as MainManifestServerUri but does no empty
                // check, so it can return null or an empty configured value.
                string serverPath = TestServerPath;

                if (serverPath == null)
                    serverPath = AppConfiguration.appUpdater.UpdaterConfiguration.application.server.xmlServerPath;

                return serverPath;
            }
        }

        /// <summary>
        /// Name Update Verzeichnis zurückgeben
        /// </summary>
        internal string UpdateDirectory
        {
            get
            {
                // Takes the directory part of xmlFileDir, so Upd\Updates.xml gives Upd. A bare
                // file name gives an empty string.
                return Path.GetDirectoryName(AppConfiguration.appUpdater.UpdaterConfiguration.application.server.xmlFileDir);
            }
        }

        /// <summary>
        /// Pfad zur lokalen Anwendung zurückgeben
        /// </summary>
        public string ApplicationLocation
        {
            get { return Utility.CurrentDirectory; }
        }

        /// <summary>
        /// Returns the registry value only when it is a non-empty string. A missing key or value,
        /// an empty string, or a non-string value all yield null, and the key is disposed on exit.
        /// </summary>
        private string TestServerPath
        {
            get
            {
                using (Microsoft.Win32.RegistryKey reg_key =
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey(LocalMachine_SubKey, false))
                {
                    if (reg_key != null)
                    {
                        object value = reg_key.GetValue(LocalMachine_Key_TestServerPath);

                        string result = value as string;
                        if ((result != null) && (result.Length > 0))
                        {
                            return result;
                        }
                    }
                }

                return null;
            }
        }
        #endregion // public properties
    }
}
