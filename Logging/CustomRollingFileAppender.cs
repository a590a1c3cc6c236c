using System;
using System.IO;
using log4net.Appender;

namespace Umbraco.Core.Logging
{
    /// <summary>
    /// An extended RollingFileAppender to auto-clean up old log files
    /// </summary>
    public class CustomRollingFileAppender : RollingFileAppender
    {
        /// <summary>
        /// On rolling the file, cleans up any old log files
        /// </summary>
        protected override void OpenFile(string fileName, bool append)
        {
            // find the old files in the same folder as the new one
            var directory = Path.GetDirectoryName(fileName);
            if (Directory.Exists(directory))
            {
                // Scans only this appender's logs, named after its file; any whose last access
                // time is more than one calendar month before now is deleted before the new file
                // opens, and one still in use is left for a later roll.
                foreach (var file in Directory.GetFiles(directory, Path.GetFileNameWithoutExtension(fileName) + "*"))
                    if (System.IO.File.GetLastAccessTime(file) < DateTime.Now.AddMonths(-1))
                        try { System.IO.File.Delete(file); } catch (IOException) { }
            }

            // Cleanup runs first so a stale file never has to be deleted after the new log is
            // open.
            base.OpenFile(fileName, append);
        }
    }
}
