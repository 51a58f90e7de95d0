using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using melmenex.uab;

namespace Updater
{
    /// <summary>
    /// Runs the updater against the update server that AppConfiguration.xml names: checks, lists the
    /// update types, downloads them and, once every download has ended, applies the finished ones;
    /// it prints every step.
    /// </summary>
    static class Program
    {
        const string ServerPath = "/tmp/jaltalor-update-server";
        static readonly AutoResetEvent changed = new AutoResetEvent(false);
        static readonly List<string> ended = new List<string>();

        static void Main()
        {
            // the update server: the shipped server folder, placed where AppConfiguration.xml points
            foreach (string file in Directory.GetFiles(Path.Combine(Utility.CurrentDirectory, "server"), "*", SearchOption.AllDirectories))
            {
                string target = ServerPath + file.Substring(Path.Combine(Utility.CurrentDirectory, "server").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            Launcher launcher = new Launcher();
            launcher.UpdateStateChanged += new Launcher.UpdateStateChangedEventHandler(Launcher_UpdateStateChanged);
            launcher.Start();
            // a start first tells the state a former one left: downloads it began go on by
            // themselves and finished ones wait to be applied; else the server is checked
            WaitFor(launcher, UpdateState.UpdatesAvailable, UpdateState.DownloadStarted, UpdateState.DownloadProgress, UpdateState.DownloadError, UpdateState.DownloadCompleted);
            bool apply = launcher.UpdateState == UpdateState.DownloadCompleted;
            List<string> chosen = new List<string>();
            if (launcher.UpdateState == UpdateState.UpdatesAvailable)
            {
                List<ManifestInfo> offered = new List<ManifestInfo>();
                foreach (string updateType in launcher.GetManifestTypes())
                {
                    ManifestInfo info = launcher.GetManifestInfoFromUpdateType(updateType);
                    Console.WriteLine("update offered: {0} ({1})", updateType, info.ManifestId);
                    offered.Add(info);
                    chosen.Add(info.ManifestId);
                }
                launcher.DownloadUpdates(offered.ToArray());
            }
            else if (!apply && launcher.ActualStateInfo.ManifestsToApply != null)
            {
                foreach (ManifestInfo info in launcher.ActualStateInfo.ManifestsToApply)
                {
                    if (info.UpdateState != UpdateState.DownloadCompleted)
                        chosen.Add(info.ManifestId);
                }
            }
            if (chosen.Count > 0 || apply)
            {
                // every chosen download ends, finished or refused; ten seconds without a step end the wait
                while (!Ended(chosen) && changed.WaitOne(10000))
                {
                }
                launcher.ApplyUpdates(Launcher.ProcessMethod.Synchron);
                string installed = Path.Combine(Utility.CurrentDirectory, "installed");
                Console.WriteLine("installed: {0}", Directory.Exists(installed) ? string.Join(", ", Directory.GetFiles(installed)) : string.Empty);
            }
            launcher.End(true);
        }

        static void Launcher_UpdateStateChanged(object sender, Launcher.UpdateStateChangedEventArgs e)
        {
            Console.WriteLine("state: {0} {1} success={2}", e.UpdateState, e.ManifestId, e.Success);
            if (e.ManifestId != null && (e.UpdateState == UpdateState.DownloadCompleted || e.UpdateState == UpdateState.DownloadError))
            {
                lock (ended)
                {
                    ended.Add(e.ManifestId);
                }
            }
            changed.Set();
        }

        static bool Ended(List<string> chosen)
        {
            lock (ended)
            {
                foreach (string manifestId in chosen)
                {
                    if (!ended.Contains(manifestId))
                        return false;
                }
                return true;
            }
        }

        static void WaitFor(Launcher launcher, params UpdateState[] states)
        {
            // each step reports its end through UpdateStateChanged; ten seconds without one ends the wait
            while (Array.IndexOf(states, launcher.UpdateState) < 0 && changed.WaitOne(10000))
            {
            }
        }
    }
}
