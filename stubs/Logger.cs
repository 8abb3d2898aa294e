// Stand-in for the maker's BkLogger logging library, which is not available here.
// Each call appends one line (time, level, message) to Log\yyyyMMdd.log in the current folder.
using System;
using System.IO;

namespace BkLogger
{
    public class Logger
    {
        public static readonly Logger Instance = new Logger();

        object fileLock = new object();

        public void Debug(string msg)
        {
            Write("DEBUG", msg);
        }
        public void Info(string msg)
        {
            Write("INFO", msg);
        }
        public void Warn(string msg)
        {
            Write("WARN", msg);
        }
        public void Error(string msg)
        {
            Write("ERROR", msg);
        }
        private void Write(string level, string msg)
        {
            // The polling and programming threads log too, so writes are serialised.
            lock (fileLock)
            {
                string dir = Path.Combine(System.Environment.CurrentDirectory, "Log");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + msg + Environment.NewLine);
            }
        }
    }
}
