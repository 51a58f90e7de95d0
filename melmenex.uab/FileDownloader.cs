/*
 * Copies an update's files from the server folder into the task's download folder on a background
 * thread, and reports the start, progress after each file, and then either completion or an error.
 */
using System;
using System.IO;
using System.Threading;

namespace melmenex.uab
{
    /// <summary>
    /// Copies a manifest's files from its server folder into the task's download folder
    /// (BaseDir/downloader/&lt;applicationId&gt;/&lt;taskId&gt;).
    /// </summary>
    public class FileDownloader : IDownloader
    {
        public event DownloadTaskProgressEventHandler DownloadProgress;
        public event DownloadTaskStartedEventHandler DownloadStarted;
        public event DownloadTaskCompletedEventHandler DownloadCompleted;
        public event DownloadTaskErrorEventHandler DownloadError;

        public void Download(UpdaterTask task, TimeSpan maxWaitTime)
        {
            // The task must carry an update manifest; any other manifest type throws here, before
            // DownloadStarted is raised.
            MgmtManifest manifest = (MgmtManifest)task.Manifest;
            FilesCollection files = manifest.Files;
            if (DownloadStarted != null) DownloadStarted(this, new TaskEventArgs(task));
            try
            {
                // All sizes are summed before copying, so every progress event has the total; a
                // missing source file fails here, before anything is copied.
                long total = 0, done = 0;
                for (int i = 0; i < files.Count; i++)
                {
                    total += new FileInfo(Path.Combine(manifest.ServerLocation, files[i].Source)).Length;
                }
                for (int i = 0; i < files.Count; i++)
                {
                    string destination = Path.Combine(task.DownloadFilesBase, files[i].Source);
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    File.Copy(Path.Combine(manifest.ServerLocation, files[i].Source), destination, true);
                    done += new FileInfo(destination).Length;
                    // Progress for a file is reported after its copy: with files of 100 and 300
                    // bytes, the events read 1/2 with 100 of 400 bytes, then 2/2 with 400 of 400.
                    if (DownloadProgress != null) DownloadProgress(this, new DownloadTaskProgressEventArgs(task, i + 1, files.Count, done, total));
                }
            }
            catch (Exception ex)
            {
                if (DownloadError != null) DownloadError(this, new DownloadTaskErrorEventArgs(task, ex));
                // An exception from a copy or from a progress listener ends the download with
                // DownloadError and no DownloadCompleted.
                return;
            }
            if (DownloadCompleted != null) DownloadCompleted(this, new TaskEventArgs(task));
        }

        public void BeginDownload(UpdaterTask task)
        {
            Thread thread = new Thread(new ParameterizedThreadStart(this.DownloadTask));
            thread.Name = "FileDownloader";
            // A background thread does not keep the process alive, and every event of this
            // download is raised on it.
            thread.IsBackground = true;
            thread.Start(task);
        }

        private void DownloadTask(object task)
        {
            Download((UpdaterTask)task, TimeSpan.MaxValue);
        }

        public bool CancelDownload(UpdaterTask task)
        {
            return false;
        }
    }
}
