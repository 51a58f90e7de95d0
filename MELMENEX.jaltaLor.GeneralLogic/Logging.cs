using System;
using System.Diagnostics;
using System.IO;

namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// Writes the program's log lines, with a time stamp, to JaltaLor.log in the temp folder and to
    /// the trace. WriteLineStartTime starts a measurement that the next WriteLine with a duration
    /// reports, marked when it took longer than the duration given.
    /// </summary>
    public static class Logging
    {
        static readonly object sync = new object();
        [ThreadStatic]
        static Stopwatch stopwatch;

        public static string LogFile
        {
            get { return Path.Combine(Path.GetTempPath(), "JaltaLor.log"); }
        }

        public static void WriteLine(string text)
        {
            lock (sync)
            {
                string line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, text);
                Trace.WriteLine(line);
                File.AppendAllText(LogFile, line + Environment.NewLine);
            }
        }

        public static void WriteLine(Exception ex)
        {
            WriteLine(ex.ToString());
        }

        public static void WriteLineStartTime(string text)
        {
            stopwatch = Stopwatch.StartNew();
            WriteLine(text);
        }

        /// <summary>
        /// Writes the text with the time since the last WriteLineStartTime; "(slow)" marks a time
        /// over the given milliseconds.
        /// </summary>
        public static void WriteLine(string text, long ms)
        {
            long elapsed = stopwatch == null ? 0 : stopwatch.ElapsedMilliseconds;
            WriteLine(String.Format("{0} ({1} ms{2})", text, elapsed, elapsed > ms ? ", slow" : ""));
        }
    }
}
