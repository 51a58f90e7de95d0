using System.Threading;

namespace melmenex.uab
{
    /// <summary>
    /// Applies the downloaded updates on a thread of its own.
    /// </summary>
    public class PostProcessor
    {
        public PostProcessor()
        {
        }

        public void Execute()
        {
            new Thread(ApplicationUpdaterManager.GetUpdater().ResumePendingUpdates) { Name = "PostProcessor" }.Start();
        }
    }
}
