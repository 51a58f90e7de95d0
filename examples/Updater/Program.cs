using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using melmenex.uab;

namespace Updater
{
    /// <summary>
    /// Runs the updater against the update server that AppConfiguration.xml names: checks, lists the
    /// update types, downloads and applies them, and prints every step.
    /// </summary>
    static class Program
    {
        const string ServerPath = "/tmp/jaltalor-update-server";

        static void Main()
        {
            // the update server: the shipped server folder, placed where AppConfiguration.xml points
            foreach (string file in Directory.GetFiles(Path.Combine(Utility.CurrentDirectory, "server"), "*", SearchOption.AllDirectories))
            {
                string target = ServerPath + file.Substring(Path.Combine(Utility.CurrentDirectory, "server").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            AutoResetEvent changed = new AutoResetEvent(false);
            Launcher launcher = new Launcher();
            launcher.UpdateStateChanged += delegate (object sender, Launcher.UpdateStateChangedEventArgs e)
            {
                Console.WriteLine("state: {0} {1} success={2}", e.UpdateState, e.ManifestId, e.Success);
                changed.Set();
            };
            launcher.Start();
            WaitFor(launcher, changed, UpdateState.UpdatesAvailable);
            List<ManifestInfo> chosen = new List<ManifestInfo>();
            foreach (string updateType in launcher.UpdateState == UpdateState.UpdatesAvailable ? launcher.GetManifestTypes() : new List<string>())
            {
                ManifestInfo info = launcher.GetManifestInfoFromUpdateType(updateType);
                Console.WriteLine("update offered: {0} ({1})", updateType, info.ManifestId);
                chosen.Add(info);
            }
            if (chosen.Count > 0)
            {
                launcher.DownloadUpdates(chosen.ToArray());
                WaitFor(launcher, changed, UpdateState.DownloadCompleted, UpdateState.DownloadError);
                launcher.ApplyUpdates(Launcher.ProcessMethod.Synchron);
                Console.WriteLine("installed: {0}", string.Join(", ", Directory.GetFiles(Path.Combine(Utility.CurrentDirectory, "installed"))));
            }
            launcher.End(true);
        }

        static void WaitFor(Launcher launcher, AutoResetEvent changed, params UpdateState[] states)
        {
            // each step reports its end through UpdateStateChanged; ten seconds without one ends the wait
            while (Array.IndexOf(states, launcher.UpdateState) < 0 && changed.WaitOne(10000))
            {
            }
        }
    }
}
