/*
 * Tests the melmenex.uab Launcher against a local server folder. The static constructor writes
 * AppConfiguration.xml, pointing a FileDownloader at Server and Updates.xml, plus a ".sig" file
 * with the config's SHA-256 hex. Each instance clears earlier folders, then writes Data.txt, its
 * manifest (holding Data.txt's signature and a copy task into installed-test), and a main manifest
 * listing it as ProductDatabase. Launcher events are recorded in events and signal changed, and
 * WaitFor blocks until a wanted state is reached. The tests follow the order Start,
 * DownloadUpdates, ApplyUpdates, End.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using melmenex.uab;
using Xunit;

namespace JaltaLor.Tests.Updater
{
    /// <summary>
    /// The updater against a server folder that each test lays out; AppConfiguration.xml (signed)
    /// points at it.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Must equal the xmlServerPath written into the configuration.
        /// </summary>
        const string Server = "/tmp/jaltalor-test-update-server";
        const string ManifestId = "0D5E3A1C-9B2F-4F6E-8C7D-2A1B3C4D5E6F";
        /// <summary>
        /// BaseDir is the configured tempDir "updater-test", and Installed is the packagePath
        /// "installed-test"; both sit under Utility.CurrentDirectory.
        /// </summary>
        static readonly string BaseDir = Path.Combine(Utility.CurrentDirectory, "updater-test");
        static readonly string Installed = Path.Combine(Utility.CurrentDirectory, "installed-test");
        /// <summary>
        /// events is locked when added to, because the handler may run on another thread; changed
        /// is auto-reset, so each Set releases one wait.
        /// </summary>
        readonly List<Launcher.UpdateStateChangedEventArgs> events = new List<Launcher.UpdateStateChangedEventArgs>();
        readonly AutoResetEvent changed = new AutoResetEvent(false);

        static UpdaterTests()
        {
            string config = Path.Combine(Utility.CurrentDirectory, "AppConfiguration.xml");
            File.WriteAllText(config, "<configuration><appUpdater><UpdaterConfiguration>"
                + "<downloader type=\"melmenex.uab.FileDownloader, melmenex.uab\" />"
                + "<application applicationId=\"test\"><client baseDir=\"\" tempDir=\"updater-test\" />"
                + "<server xmlServerPath=\"" + Server + "\" xmlFileDir=\"updates/Updates.xml\" /></application>"
                + "</UpdaterConfiguration></appUpdater></configuration>");
            // The config's signature goes beside it in a ".sig" file.
            File.WriteAllText(config + ".sig", Signature(config));
        }

        public UpdaterTests()
        {
            // Clears folders left by an earlier test before laying out new ones.
            Dispose();
            Directory.CreateDirectory(Server + "/updates/db");
            File.WriteAllText(Server + "/updates/db/Data.txt", "product data 2");
            File.WriteAllText(Server + "/updates/db/Manifest.xml", "<Manifest id=\"" + ManifestId + "\">"
                + "<files><file source=\"Data.txt\" signature=\"" + Signature(Server + "/updates/db/Data.txt") + "\" /></files>"
                + "<activation><task type=\"melmenex.uab.Activator.FileInstaller, melmenex.uab\">"
                + "<config installType=\"copy\" packagePath=\"installed-test\" propertyValues=\"\" uiLevel=\"none\" /></task></activation></Manifest>");
            // fileSize 14 is the byte length of "product data 2": 7 + 1 + 4 + 1 + 1.
            File.WriteAllText(Server + "/updates/Updates.xml", "<MainManifest id=\"7A2B4C6D-1E3F-4A5B-9C8D-0E1F2A3B4C5D\">"
                + "<manifest manifestId=\"" + ManifestId + "\" updateType=\"ProductDatabase\" location=\"db/Manifest.xml\" fileSize=\"14\" link=\"\" />"
                + "</MainManifest>");
        }

        public void Dispose()
        {
            // Deletes the three folders recursively when they exist.
            foreach (string dir in new[] { Server, BaseDir, Installed })
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        static string Signature(string path)
        {
            // Uppercase hex with the dashes removed: bytes 0x0A, 0xFF give "0A-FF", then "0AFF".
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
        }

        Launcher Start()
        {
            Launcher launcher = new Launcher();
            // Subscribed before Start, so no early state change is missed.
            launcher.UpdateStateChanged += (sender, e) => { lock (events) events.Add(e); changed.Set(); };
            launcher.Start();
            WaitFor(launcher, UpdateState.UpdatesAvailable);
            return launcher;
        }

        void WaitFor(Launcher launcher, params UpdateState[] states)
        {
            // Loops until the state is one of states, or until 10 seconds pass with no event
            // (WaitOne returns false); callers then assert the state.
            while (Array.IndexOf(states, launcher.UpdateState) < 0 && changed.WaitOne(10000)) { }
        }

        Launcher Download()
        {
            Launcher launcher = Start();
            // Only the ProductDatabase manifest is downloaded.
            launcher.DownloadUpdates(new[] { launcher.GetManifestInfoFromUpdateType("ProductDatabase") });
            WaitFor(launcher, UpdateState.DownloadCompleted, UpdateState.DownloadError);
            return launcher;
        }

        [Fact]
        public void CheckFindsTheUpdatesOnTheServer()
        {
            Launcher launcher = Start();
            Assert.Equal(UpdateState.UpdatesAvailable, launcher.UpdateState);
            Assert.Equal(new[] { "ProductDatabase" }, launcher.GetManifestTypes());
            Assert.Equal(ManifestId, launcher.GetManifestInfoFromUpdateType("ProductDatabase").ManifestId);
            Assert.Null(launcher.GetManifestInfoFromUpdateType("Firmware"));
            launcher.End(true);
        }

        [Fact]
        public void DownloadIsVerifiedAndAChangedFileRefused()
        {
            Launcher launcher = Download();
            Assert.Equal(UpdateState.DownloadCompleted, launcher.UpdateState);
            launcher.End(true);
            // Clears the folders; the next instance's constructor lays out the server again.
            Dispose();

            // the file on the server no longer matches its signature in the manifest
            new UpdaterTests();
            // The appended text no longer matches the signature in the manifest.
            File.AppendAllText(Server + "/updates/db/Data.txt", " changed");
            launcher = Download();
            Assert.Equal(UpdateState.DownloadError, launcher.UpdateState);
            // The recorded DownloadError event reports Success false.
            Assert.False(events.Find(e => e.UpdateState == UpdateState.DownloadError).Success);
            launcher.End(true);
        }

        [Fact]
        public void ApplyInstallsTheFilesAndTheStateIsKept()
        {
            Launcher launcher = Download();
            // Synchron returns only once activation has finished, so the state can be asserted at
            // once.
            launcher.ApplyUpdates(Launcher.ProcessMethod.Synchron);
            Assert.Equal(UpdateState.ActivationCompleted, launcher.UpdateState);
            Assert.Equal("product data 2", File.ReadAllText(Path.Combine(Installed, "Data.txt")));
            launcher.End(true);

            // A new Launcher, not started, reads the state kept by the previous one.
            Launcher next = new Launcher();
            Assert.Equal(UpdateState.ActivationCompleted, next.UpdateState);
            Assert.Equal(UpdateState.ActivationCompleted, next.ActualStateInfo.ManifestsToApply[0].UpdateState);
        }

        [Fact]
        public void ADownloadIsNotInstalledWhileItIsCheckedNorWhenRefused()
        {
            File.AppendAllText(Server + "/updates/db/Data.txt", " changed");
            Launcher launcher = null;
            Thread apply = null;
            // an apply asked for while the finished download is being checked
            DownloadCompletedEventHandler applyMeanwhile = (sender, e) =>
            {
                // Runs from the updater's DownloadCompleted, so the apply starts while the
                // finished download is still being checked; the handler waits up to 500 ms.
                apply = new Thread(() => launcher.ApplyUpdates(Launcher.ProcessMethod.Synchron));
                apply.Start();
                apply.Join(500);
            };
            // Removed in finally, since the handler is attached to the updater that GetUpdater
            // returns, outside this test.
            ApplicationUpdaterManager.GetUpdater().DownloadCompleted += applyMeanwhile;
            try
            {
                launcher = Start();
                launcher.DownloadUpdates(new[] { launcher.GetManifestInfoFromUpdateType("ProductDatabase") });
                WaitFor(launcher, UpdateState.DownloadError);
                // apply was set by the handler, which ran when the download completed.
                apply.Join();
            }
            finally
            {
                ApplicationUpdaterManager.GetUpdater().DownloadCompleted -= applyMeanwhile;
            }
            Assert.False(File.Exists(Path.Combine(Installed, "Data.txt")));
            launcher.End(true);
        }

        [Fact]
        public void ARefusedDownloadIsFetchedAgainByTheNextStartAndInstalledOnceGood()
        {
            string data = File.ReadAllText(Server + "/updates/db/Data.txt");
            File.AppendAllText(Server + "/updates/db/Data.txt", " changed");
            // this start is left without an end, as a program stopped there
            Launcher first = Download();
            // The good content is restored before a new Launcher starts.
            File.WriteAllText(Server + "/updates/db/Data.txt", data);
            Launcher next = new Launcher();
            // This handler only signals changed, so WaitFor can see the new launcher's states.
            next.UpdateStateChanged += (sender, e) => changed.Set();
            next.Start();
            WaitFor(next, UpdateState.DownloadCompleted);
            next.ApplyUpdates(Launcher.ProcessMethod.Synchron);
            Assert.Equal("product data 2", File.ReadAllText(Path.Combine(Installed, "Data.txt")));
            // The first launcher is ended only after the second has installed.
            first.End(true);
            next.End(true);
        }
    }
}
