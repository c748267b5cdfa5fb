/*
 * Formats log entries as text and appends them to files. Log.Write hands an entry to Write, which
 * builds the body with GetWritedString. IntWrite then stamps it with the time and appends it to
 * Log.FilePath and, if set, Log.SecondFilePath. GetWritedString names the log type, then for an
 * exception lists its fields through AddIndentedInfo, with one block per inner exception at a
 * deeper indent, plus the loader exceptions of a ReflectionTypeLoadException. ProcessMessage
 * writes one-line trace messages to Log.MessagesPath under its own lock. Errors opening or writing
 * the files are swallowed.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Alnotor
{
    /// <summary>
    /// Log falls back to this provider when none is set; it holds no instance state, so the two
    /// static locks are shared by every instance.
    /// </summary>
    internal class FileLogger : ILogProvider
    {
        /// <summary>
        /// Serializes appends to the main and second log files across threads.
        /// </summary>
        static object lockObj = new object();
        /// <summary>
        /// Guards only the messages file, so trace messages and log entries do not wait on each
        /// other.
        /// </summary>
        static object msgLock = new object();

        public void Shutdown()
        {}

        /// <summary>
        /// The header line is the upper-case type name. With an exception it is followed by
        /// optional ADDITION TEXT, the exception block, then each inner exception one tab deeper,
        /// so an exception two levels down is indented by two tabs. Without an exception the text
        /// follows the header as it is. forEvent adds the timestamp that IntWrite would otherwise
        /// add, so event text and file text share one format.
        /// </summary>
        internal static string GetWritedString(string additionText, Exception ex, Log.LogType logType, bool forEvent = false)
        {
            string strMessage = "";
            int nIndent = 0;

            switch (logType)
            {
                case Log.LogType.Error:
                    strMessage = "ERROR";
                    break;
                case Log.LogType.Warning:
                    strMessage = "WARNING";
                    break;
                case Log.LogType.Information:
                    strMessage = "INFORMATION";
                    break;
                case Log.LogType.Debug:
                    strMessage = "DEBUG";
                    break;
                default:
                    strMessage = "UNKNOWN";
                    break;
            }
            strMessage += "\r\n";

            if (ex != null)
            {
                if (!string.IsNullOrEmpty(additionText))
                    strMessage += "ADDITION TEXT:\t" + additionText + "\r\n";

                strMessage = AddIndentedInfo(strMessage, ex, nIndent);
                
                // nIndent grows with each inner level; it is reset before it is used again below.
                for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                {
                    nIndent++;
                    strMessage += GetIndent(nIndent) + "--INNER EXCEPTION--" + "\r\n";
                    strMessage = AddIndentedInfo(strMessage, inner, nIndent);
                }

                if (ex is ReflectionTypeLoadException)
                {
                    // Loader exceptions are always listed at one tab, whatever depth the inner
                    // chain reached.
                    nIndent = 1;

                    foreach (Exception exType in (ex as ReflectionTypeLoadException).LoaderExceptions)
                    {
                        strMessage += GetIndent(nIndent) + "--LOADER EXCEPTION--" + "\r\n";
                        strMessage = AddIndentedInfo(strMessage, exType, nIndent);
                    }
                }
            }
            else
                strMessage += additionText;

            if (forEvent)
                strMessage = AddDateTime(strMessage);

            return strMessage;
        }

        public void Write(string additionText, Exception ex, Log.LogType logType)
        {
            string strMessage = GetWritedString(additionText, ex, logType);

            IntWrite(strMessage);
        }

        /// <summary>
        /// Prepends the local time. The appended CR/LF is then trimmed off together with any
        /// trailing CR/LF of the text itself, so a body ending in "\r\n\r\n" loses all its final
        /// breaks, and WriteLine later supplies one.
        /// </summary>
        private static string AddDateTime(string text)
        {
            string strMessage = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + text + "\r\n";

            try
            {
                if (!string.IsNullOrEmpty(strMessage))
                    strMessage = strMessage.TrimEnd('\r', '\n');
            }
            catch
            { }

            return strMessage;
        }

        /// <summary>
        /// Both paths are read through Log, which checks the disk again for daily and size rotation
        /// on each call, so each entry goes to the file that is current at that moment.
        /// </summary>
        private static void IntWrite(string text)
        {
            string strMessage = AddDateTime(text);

            if (lockObj == null)
                lockObj = new object();

            lock (lockObj)
            {
                try
                {
                    // Appends, creating the file if it is absent. A failure such as a locked file
                    // or a missing folder drops this entry for the main file only, and the second
                    // file is still tried.
                    using (StreamWriter streamWriter = new StreamWriter(Log.FilePath, true))
                        streamWriter.WriteLine(strMessage);
                }
                catch { }

                string strFilePath2 = Log.SecondFilePath;
                if (!string.IsNullOrEmpty(strFilePath2))
                {
                    try
                    {
                        using (StreamWriter streamWriter = new StreamWriter(strFilePath2, true))
                            streamWriter.WriteLine(strMessage);
                    }
                    catch
                    { 
                    }
                }
            }
        }

        /// <summary>
        /// Appends one exception's block: the summary message, type, source, target site, the stack
        /// trace framed by [STACK TRACE] markers, then every other public property with a non-empty
        /// string value. Each line is prefixed by the indent, and an empty line ends the block.
        /// </summary>
        internal static string AddIndentedInfo(string strMessage, Exception ex, int nIndent)
        {
            string strIndent = GetIndent(nIndent);

            // These properties are written above, or, for InnerException, by the caller's loop, so
            // the reflection pass skips them.
            ArrayList arProps = new ArrayList(new string[] { "Message", "Type", "Source", "TargetSite", "StackTrace", "InnerException" });

            // GetSummuriseMessage also appends the messages of all inner exceptions, so this entry
            // can span several lines.
            if (!string.IsNullOrEmpty(ex.Message))
                strMessage += strIndent + AddTabs("Message:") + GetSummuriseMessage(ex, nIndent);

            if (!string.IsNullOrEmpty(ex.GetType().FullName))
                strMessage += strIndent + AddTabs("Type:") + ex.GetType().FullName + "\r\n";

            if (!string.IsNullOrEmpty(ex.Source))
                strMessage += strIndent + AddTabs("Source:") + ex.Source + "\r\n";

            if (ex.TargetSite != null && !string.IsNullOrEmpty(ex.TargetSite.Name))
                strMessage += strIndent + AddTabs("TargetSite:") + ex.TargetSite.Name + "\r\n";
            //StackTrace
            if (ex.StackTrace != null && ex.StackTrace != "")
            {
                strMessage += strIndent + "[STACK TRACE]" + "\r\n";
                // Each frame line is trimmed and placed two tabs past the indent.
                string[] arrStackTrace = ex.StackTrace.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string strLine in arrStackTrace)
                {
                    string strValue = strLine.TrimStart();

                    strMessage += strIndent + "\t\t" + strValue + "\r\n";
                }
                strMessage += strIndent + "[STACK TRACE]" + "\r\n";
            }

            foreach (PropertyInfo prop in ex.GetType().GetProperties())
            {
                if (!arProps.Contains(prop.Name))
                {
                    // Convert.ToString turns a null value into an empty string, so null properties
                    // are left out.
                    string strValue = Convert.ToString(prop.GetValue(ex, null));
                    if (!string.IsNullOrEmpty(strValue))
                        strMessage += strIndent + AddTabs(prop.Name + ":") + strValue + "\r\n";
                }
            }

            strMessage += "\r\n";

            return strMessage;
        }

        /// <summary>
        /// Returns nIndent tab characters; zero or a negative count gives an empty string.
        /// </summary>
        private static string GetIndent(int nIndent)
        {
            string strIndent = "";
            for (int i = 0; i < nIndent; i++)
                strIndent += "\t";

            return strIndent;
        }
        /// <summary>
        /// Builds one line per exception in the chain: indent, message, and the first stack-trace
        /// line, for example "Bad input STACK TOP: at X.Y()". An AdvancedLogInfoException adds no
        /// line of its own; its inner exception is summarised instead. Every line uses the same
        /// indent.
        /// </summary>
        private static string GetSummuriseMessage(Exception ex, int nIndent)
        {
            if (ex is AdvancedLogInfoException)
                return GetSummuriseMessage(ex.InnerException, nIndent);

            string strIndent = GetIndent(nIndent);

            string strMessage = "";
            if (!string.IsNullOrEmpty(ex.Message))
                strMessage += strIndent + ex.Message;

            if (ex.StackTrace != null && ex.StackTrace != "")
            {
                string[] arrStackTrace = ex.StackTrace.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (arrStackTrace != null && arrStackTrace.Length > 0)
                {
                    strMessage += " STACK TOP: " + arrStackTrace[0].TrimStart();
                }
            }

            strMessage += "\r\n";

            if (ex.InnerException != null)
                strMessage +=  GetSummuriseMessage(ex.InnerException, nIndent);

            return strMessage;
        }

        /// <summary>
        /// Upper-cases the label and pads it with tabs up to the 16-column mark, with tab stops
        /// every 8 columns. "Message:" (8 chars) gets one tab, "Type:" (5) gets two, and
        /// "TargetSite:" (11) gets one. A label of 16 or more chars gets none.
        /// </summary>
        private static string AddTabs(string strName)
        {
            string strUpperName = strName.ToUpper();
            int nTabs = 16 - strName.Length;
            int nNum = nTabs / 8;
            if (nTabs % 8 > 0)
                nNum++;

            for (int i = 0; i < nNum; i++)
                strUpperName += "\t";

            return strUpperName;
        }

        #region IMessageProcessor Members

        /// <summary>
        /// Writes "time; domain id; thread id(thread name); message", such as "dd/MM/yyyy
        /// HH:mm:ss.fff; 1; 7(Worker); started", optionally followed by the caller chain. It
        /// returns at once when messages are off or no messages path is set, and any exception is
        /// swallowed.
        /// </summary>
        public void ProcessMessage(string message, bool stackTrace)
        {
            if (!Log.WriteMessages || string.IsNullOrEmpty(Log.MessagesPath))
                return;

            try
            {
                Thread tr = Thread.CurrentThread;
                int domID = AppDomain.CurrentDomain.Id;
                string messageStart = domID.ToString() + "; " + tr.ManagedThreadId.ToString();
                if (!string.IsNullOrEmpty(tr.Name))
                    messageStart += "(" + tr.Name + ")";
                messageStart += "; ";

                message = messageStart + message;

                if (stackTrace)
                {
                    string strStackTrace = GetStackTrace();
                    message = message + "; Stack trace: " + strStackTrace;
                }
                if (msgLock == null)
                    msgLock = new object();

                lock (msgLock)
                {
                    // The path is checked again because MessagesPath recomputes the rotated file
                    // name on every read.
                    if (!string.IsNullOrEmpty(Log.MessagesPath))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(Log.MessagesPath, true))
                        {
                            string time = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff");
                            streamWriter.WriteLine(time + "; " + message);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lists the calling methods innermost first as "Type::Method" joined by ", ", for example
        /// "Form1::OnLoad, Form::OnLoad". Frames are filtered by method name only, so any method
        /// named GetStackTrace or ProcessMessage, in any type, is left out. On failure the names
        /// gathered so far are returned.
        /// </summary>
        private static string GetStackTrace(StackTrace st = null)
        {
            string strStackTrace = "";
            try
            {
                StackTrace trace;
                if (st == null)
                    trace = new StackTrace();
                else
                    trace = st;

                foreach (StackFrame f in trace.GetFrames())
                {
                    MethodBase mb = f.GetMethod();
                    if (!mb.Name.Equals("GetStackTrace") && !mb.Name.Equals("ProcessMessage"))
                    {
                        string methodName = string.Format(
                        "{0}::{1}",
                         mb.ReflectedType != null ? mb.ReflectedType.Name : String.Empty,
                         mb.Name);
                        strStackTrace += methodName + ", ";
                    }
                }
            }
            catch
            {
            }
            // Removes the separator after the last name.
            strStackTrace = strStackTrace.TrimEnd(new char[] { ' ', ',' });
            return strStackTrace;
        }

        #endregion
    }
}
