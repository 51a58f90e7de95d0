/*
 * Runs an update's activation in two phases over one list of processors. Prepare builds a
 * processor for each entry in the manifest's activation list, in manifest order, and has each
 * check its inputs. Execute then runs them in the same order and, if any of them throws, calls
 * OnError on every listed processor before rethrowing. FileInstaller is one such processor: it
 * copies downloaded files into the application folder and deletes its copies again on OnError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using melmenex.uab.Configuration;
using melmenex.uab.Utilities;

namespace melmenex.uab.Activator
{
    /// <summary>
    /// Runs the activation tasks of an update's manifest: each processor named by type is made,
    /// prepared and then executed; on an error every processor is told to undo.
    /// </summary>
    public class ActivationManager
    {
        /// <summary>
        /// Filled by Prepare and read by Execute, so Prepare must run first or Execute has nothing
        /// to run.
        /// </summary>
        private readonly List<IActivationProcessor> processors = new List<IActivationProcessor>();

        public ActivationManager()
        {
        }

        public void Prepare(UpdaterTask task)
        {
            foreach (ActivationProcessorProviderData data in task.Manifest.ActivationProcessors)
            {
                IActivationProcessor processor = ProcessorFactory.Create(data.TypeName);
                if (processor == null)
                {
                    throw new InvalidOperationException(data.TypeName + " is no activation processor.");
                }
                // A processor joins the list before its PrepareExecution, so a pause or error
                // thrown there leaves it listed; the caller then drops this whole manager.
                processor.Init(data, task);
                processors.Add(processor);
                processor.PrepareExecution();
            }
        }

        public void Execute()
        {
            try
            {
                foreach (IActivationProcessor processor in processors)
                {
                    processor.Execute();
                }
            }
            catch
            {
                // Every listed processor is told, including those that had not run yet; a
                // FileInstaller that never ran has an empty list and deletes nothing.
                foreach (IActivationProcessor processor in processors)
                {
                    processor.OnError();
                }
                throw;
            }
        }
    }

    /// <summary>
    /// Installs an update's downloaded files into the package folder of the application.
    /// </summary>
    public class FileInstaller : IActivationProcessor
    {
        private ActivationProcessorProviderData data;
        private UpdaterTask task;
        private readonly List<string> installed = new List<string>();

        public void Init(ActivationProcessorProviderData data, UpdaterTask task)
        {
            this.data = data;
            this.task = task;
        }

        public void PrepareExecution()
        {
            FilesCollection files = task.Manifest.Files;
            for (int i = 0; i < files.Count; i++)
            {
                // A missing file pauses activation instead of failing it; the manager reports this
                // as an aborted initialization, not as an activation error.
                if (!File.Exists(Path.Combine(task.DownloadFilesBase, files[i].Source)))
                {
                    throw new ActivationPausedException();
                }
            }
        }

        public void Execute()
        {
            string target = Path.Combine(MgmtFactory.MgmtAppConfiguration.ApplicationLocation, data.PackagePath);
            FilesCollection files = task.Manifest.Files;
            for (int i = 0; i < files.Count; i++)
            {
                // Example: ApplicationLocation /app, PackagePath pkg and Source lib/a.dll give
                // /app/pkg/lib/a.dll; a file already there is overwritten.
                string destination = Path.Combine(target, files[i].Source);
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(Path.Combine(task.DownloadFilesBase, files[i].Source), destination, true);
                installed.Add(destination);
            }
        }

        public void OnError()
        {
            foreach (string file in installed)
            {
                File.Delete(file);
            }
        }
    }
}
