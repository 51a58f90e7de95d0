/*
 * Keeps each pending update task in its own binary-serialized file, named by the task's id, in a
 * tasks folder under the configured base directory. RegisterTask writes or overwrites that file,
 * UnRegisterTask deletes it and GetTasks reads every one back, each while holding a lock on the
 * RegistryManager, so calls through Current from several threads of this process do not
 * interleave. AlignStates copies every stored task's state into a StateInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace melmenex.uab
{
    /// <summary>
    /// The pending update tasks, kept one file a task under BaseDir/tasks so that they outlive the
    /// program.
    /// </summary>
    public class RegistryManager
    {
        private static readonly RegistryManager current = new RegistryManager();

        public static RegistryManager Current
        {
            get { return current; }
        }

        private static string TasksDirectory
        {
            get { return Path.Combine(MgmtFactory.MgmtAppConfiguration.BaseDir, "tasks"); }
        }

        private static string TaskFile(UpdaterTask task)
        {
            // Equal task ids give one file, so a later registration replaces the earlier task.
            return Path.Combine(TasksDirectory, task.TaskId + ".task");
        }

        public UpdaterTask[] GetTasks()
        {
            lock (this)
            {
                List<UpdaterTask> tasks = new List<UpdaterTask>();
                // With no tasks folder yet, the result is an empty array.
                if (Directory.Exists(TasksDirectory))
                {
                    foreach (string file in Directory.GetFiles(TasksDirectory, "*.task"))
                    {
                        using (FileStream stream = File.OpenRead(file))
                        {
                            // A file that cannot be deserialized throws out of GetTasks.
                            tasks.Add((UpdaterTask)new BinaryFormatter().Deserialize(stream));
                        }
                    }
                }
                return tasks.ToArray();
            }
        }

        /// <summary>
        /// Saves a new or changed task.
        /// </summary>
        public void RegisterTask(UpdaterTask task)
        {
            lock (this)
            {
                Directory.CreateDirectory(TasksDirectory);
                using (FileStream stream = File.Create(TaskFile(task)))
                {
                    new BinaryFormatter().Serialize(stream, task);
                }
            }
        }

        public void UnRegisterTask(UpdaterTask task)
        {
            lock (this)
            {
                File.Delete(TaskFile(task));
            }
        }

        /// <summary>
        /// Gives each chosen update the state of its pending task.
        /// </summary>
        public void AlignStates(StateInfo stateInfo)
        {
            foreach (UpdaterTask task in GetTasks())
            {
                // Each call also sets the overall state and saves the state file, so the overall
                // state ends as that of the last task listed.
                stateInfo.SetUpdateState(StateInfo.FromTaskState(task.State), task.Manifest.ManifestId, true);
            }
        }
    }
}
