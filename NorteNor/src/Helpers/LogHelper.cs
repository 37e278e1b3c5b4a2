/*
 * Supplies loggers to the other classes. GetLog hands each caller a new LogStub whose methods do
 * nothing, and Configure is empty. SimpleTxtFileLog is a second ILog implementation that appends
 * timestamped lines to a text file in the user's Personal folder.
 */
namespace NorteNor.Helpers
{
    public class LogHelper
    {
        public static void Configure()
        {
            
        }

        public static ILog GetLog()
        {
            // A fresh no-op instance per call, so every static Log field built from this discards
            // its messages.
            return new LogStub();
        }
    }

    public class SimpleTxtFileLog : ILog
    {
        
        /// <summary>
        /// Read only by the static constructor, so changing it afterwards does not change FilePath.
        /// </summary>
        public static string FileName = "Autodesk Telretor Outlook Plug-in log.txt";
        public static readonly string FilePath;

        static SimpleTxtFileLog()
        {
            var dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            FilePath = System.IO.Path.Combine(dir, FileName);
        }

        /// <summary>
        /// Each call opens the file for appending, writes one line and closes it, so no handle
        /// stays open between calls. The timestamp is the short time only, with no date.
        /// </summary>
        public void Info(string str)
        {
            using (var sw = new System.IO.StreamWriter(FilePath, true, System.Text.Encoding.UTF8))
            {
                sw.WriteLine(string.Format("{0}: [INFO] {1}", System.DateTime.Now.ToShortTimeString(), str));
            }
        }

        public void Fatal(string str)
        {
            using (var sw = new System.IO.StreamWriter(FilePath, true, System.Text.Encoding.UTF8))
            {
                sw.WriteLine(string.Format("{0}: [FATAL] {1}", System.DateTime.Now.ToShortTimeString(), str));
            }
        }

        public void Fatal(string str, System.Exception ex)
        {
            using (var sw = new System.IO.StreamWriter(FilePath, true, System.Text.Encoding.UTF8))
            {
                sw.WriteLine();
                sw.WriteLine(string.Format("{0}: [FATAL] {1}", System.DateTime.Now.ToShortTimeString(), str));
                sw.WriteLine(string.Format("[EXCEPTION] {0}", ex));
                sw.WriteLine();
            }
        }

        public void InfoFormat(string frmt, params object[] args)
        {
            using (var sw = new System.IO.StreamWriter(FilePath, true, System.Text.Encoding.UTF8))
            {
                // Formatting happens after the file is opened; if the format string is invalid,
                // the exception propagates and the using block still closes the file.
                string str = string.Format(frmt, args);
                sw.WriteLine(string.Format("{0}: [INFO] {1}", System.DateTime.Now.ToShortTimeString(), str));
            }
        }
    }

    public class LogStub : ILog
    {
        public void Info(string str)
        {
        }

        public void Fatal(string str)
        {
        }

        public void Fatal(string str, System.Exception ex)
        {
        }

        public void InfoFormat(string frmt, params object[] args)
        {
        }
    }
}
