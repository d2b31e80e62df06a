using System;
using System.IO;

namespace Acceso.uAreu
{
    /// <summary>
    /// The terminal's log: one timestamped line per call, appended to HuellaLog.txt in the folder
    /// of the offline cache. Callers write from timer threads and from catch blocks, so writes are
    /// serialized and a failed write is dropped instead of thrown.
    /// </summary>
    internal static class HuellaLog
    {
        private static readonly object _lock = new object();
        private static readonly string _path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrisaRen", "HuellaLog.txt");

        internal static void Write(string message)
        {
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    File.AppendAllText(_path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
                catch { }
            }
        }
    }
}
