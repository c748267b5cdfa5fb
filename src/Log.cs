/*
 * Acts as the static front end for logging. Initialize sets the base file path, level, message
 * switch and settings. The Write overloads then filter by level, add core and extra info, raise
 * WriteLogEvent and hand the entry to Provider, which is a FileLogger unless another one is set.
 * The file paths exposed here are recomputed on each read to add the date and a number that grows
 * as files fill. ProcessMessage forwards trace messages only when writeMessages is on, and Write
 * logs nothing before Initialize has run.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security;
using System.Threading;

namespace Alnotor
{

    [ComVisible(false)]
    public class Log
    {
        /// <summary>
        /// The base path set by Initialize; FilePath turns it into the dated, numbered name.
        /// </summary>
        private static string filePath;
        private static LevelLog _levelLog;
        static bool isInitialized = false;
        /// <summary>
        /// Empty means no second copy: SecondFilePath then returns an empty string and FileLogger
        /// skips it.
        /// </summary>
        static string secondfilePath = "";

        /// <summary>
        /// The size in bytes at which GetCurrentLogFileName moves on to the next numbered file.
        /// </summary>
        public const int FILE_SIZE_BYTE_MAX = 5000000;

        /// <summary>
        /// Read by Write: while true, the current AdvancedInfoLogProvider's info is added to each
        /// entry.
        /// </summary>
        static bool _outputCurrentCoreInfo = true;

        private static ILoggerSettings loggerSettings;
        private static ILogProvider s_provider;

        public static bool IsInitialized
        {
            get { return isInitialized; }
        }

        public static bool OutputCurrentCoreInfo { get { return _outputCurrentCoreInfo; } }

        /// <summary>
        /// Empty until Initialize has run, since GetCurrentLogFileName returns empty for an empty
        /// path.
        /// </summary>
        public static String FilePath
        {
            get
            {
                return GetCurrentLogFileName(filePath);
            }
        }
        public static String SecondFilePath
        {
            get
            {
                return GetCurrentLogFileName(secondfilePath);
            }
            set { secondfilePath = value; }
        }

        /// <summary>
        /// True only at LevelLog.All. Setting it to false drops the level to Fatal, which lets only
        /// errors through.
        /// </summary>
        static public bool Debug
        {
            get { return _levelLog == LevelLog.All; }
            set { _levelLog = value ? LevelLog.All : LevelLog.Fatal; }
        }

        static string lastError = "";

        [Obsolete]
        static public string LastError { get { return lastError; } }

        static string messagesFilePath = string.Empty;
        public static string MessagesPath
        {
            get { return GetCurrentLogFileName(messagesFilePath); }
            set { messagesFilePath = value; }
        }

        static bool writeMessages = false;

        public static bool WriteMessages { get { return writeMessages; } }

        
        public static ILoggerSettings LoggerSettings
        {
            get { return loggerSettings; }
        }

        /// <summary>
        /// Used whenever Provider is null, so setting Provider to null restores file logging.
        /// </summary>
        static ILogProvider _defaultProvider = new FileLogger();
        public static ILogProvider Provider
        {
            get
            {
                if (s_provider == null)
                    return _defaultProvider;

                return s_provider;
            }
            set
            {
                s_provider = value;
            }
        }

        /// <summary>
        /// Settings are kept only when none are set yet. writeMessages can be turned on but never
        /// off by a later call. A relative name without an extension gets ".log" and is placed
        /// under CommonApplicationData\Alnotor\Logs, so "setup" becomes ...\Alnotor\Logs\setup.log.
        /// </summary>
        public static void Initialize(string filePath, bool reinitialize = false, string logLevel = "All", bool writeMessages = false, ILoggerSettings loggerSett = null)
        {
            if (isInitialized && !reinitialize)
                return;

            if (loggerSettings == null)
                loggerSettings = loggerSett;

            if (!Log.writeMessages)
                Log.writeMessages = writeMessages;

            // An unparsable level leaves ErrorWarning, since TryParseLevelLog sets that value
            // before it fails.
            LevelLogHelper.TryParseLevelLog(logLevel, out _levelLog);

            if (!System.IO.Path.IsPathRooted(filePath))
            {
                // A relative name that already has an extension keeps it, so "setup.txt" becomes
                // ...\Alnotor\Logs\setup.txt.
                if (!System.IO.Path.HasExtension(filePath))
                    filePath += ".log";
                string dirPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Alnotor\Logs");

                Log.filePath = System.IO.Path.Combine(dirPath, filePath);
            }
            else
                Log.filePath = filePath;

            isInitialized = true;
        }

        public static void LockTimeout(string strText, Exception ex)
        {
            Write(strText, ex);
            Write("Current thread ID: " + Thread.CurrentThread.ManagedThreadId);
        }
        /// <summary>
        /// When obj is null, logs "objName == null!" as information and returns true; the passed
        /// additionText is not used. Otherwise it returns false.
        /// </summary>
        public static bool WriteNullReference(string additionText, object obj, string objName)
        {
            if (obj == null)
            {
                additionText = string.Format("{0} == null!", objName);
                Write(additionText);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a daily, numbered name: setup.log becomes setup_dd_MM_yyyy_1.log for today. Once
        /// that file reaches FILE_SIZE_BYTE_MAX bytes, _2 is used, and so on. Each call checks the
        /// disk for every number it tries.
        /// </summary>
        internal static string GetCurrentLogFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return "";

            string dir = Path.GetDirectoryName(path);
            string fileName = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            string resultFileName;
            FileInfo tmpFile;
            string date_only = DateTime.Now.ToString("dd_MM_yyyy");
            string pathAndFilename_withoutNumber = Path.Combine(dir, fileName + "_" + date_only);
            int fileNumber = 1;

            while (true)
            {
                resultFileName = pathAndFilename_withoutNumber + "_" + fileNumber.ToString() + ext;
                tmpFile = new FileInfo(resultFileName);

                // The first number whose file is missing or under the limit is taken, so with _1
                // full and _2 absent the name ends in _2.
                if (!tmpFile.Exists || tmpFile.Length < FILE_SIZE_BYTE_MAX)
                    break;

                fileNumber++;
            }

            return resultFileName;
        }        

        #region Write Methods

        public static void Write(string text)
        {
            Write(text, LogType.Information);
        }

        public static void Write(string text, LogType logType)
        {
            Write(text, null, logType);
        }

        public static event Action<string> WriteLogEvent;

        public static void Write(string text, Exception exp)
        {
            Write(text, exp, LogType.Error);
        }

        /// <summary>
        /// The steps run in this order: a "#Debug" prefix forces the Debug type, then the level
        /// filter runs and entries before Initialize are dropped. Next, core info and
        /// AdvancedLogInfoException text are added. WriteLogEvent then receives the formatted,
        /// time-stamped text, and finally the provider writes the entry.
        /// </summary>
        public static void Write(string additionText, Exception exp, LogType logType)
        {
            if (additionText != null && additionText.StartsWith("#Debug"))
                logType = LogType.Debug;

            if (LevelLogHelper.Ignore(_levelLog, logType))
                return;

            if (!isInitialized)
                return;

            if (OutputCurrentCoreInfo && AdvancedInfoLogProvider.Instance != null)
            {
                IAdvancedInfoLogProvider ai = AdvancedInfoLogProvider.Instance;
                string strCore = ai.CurrentAdditionalInfo;
                if (!string.IsNullOrEmpty(strCore))
                    additionText = additionText + "\n\rCore info:" + strCore + "\r\n";
            }

            // The wrapper's text joins the message, and its inner exception is logged in its
            // place.
            if (exp is AdvancedLogInfoException)
            {
                additionText = additionText + "\n\r" + (exp as AdvancedLogInfoException).AdditionalInfo + "\r\n";
                if (exp.InnerException != null)
                    exp = exp.InnerException;

            }

            // A throwing handler is ignored, so the provider still writes the entry.
            if (WriteLogEvent != null)
            {
                try
                {
                    WriteLogEvent(FileLogger.GetWritedString(additionText, exp, logType, true));
                }
                catch
                { }
            }

            Provider.Write(additionText, exp, logType);
        }

        public static void Write(Exception exp)
        {
            Write(String.Empty, exp, LogType.Error);
        }

        public static void Write(Exception exp, LogType logType)
        {
            Write(String.Empty, exp, logType);
        }        

        #endregion

        public static void ProcessMessage(string message)
        {
            ProcessMessage(message, false);
        }

        /// <summary>
        /// FileLogger also checks WriteMessages and the messages path before writing.
        /// </summary>
        public static void ProcessMessage(string message, bool stackTrace)
        {
            if (!writeMessages)
                return;

            Provider.ProcessMessage(message, stackTrace);
        }

        /// <summary>
        /// The stop notice goes through Write, so it is logged only when the log is initialized and
        /// Information passes the level.
        /// </summary>
        public static void Shutdown()
        {
            Write("Вызвана остановка лога.");
            Provider.Shutdown();
        }

        /// <summary>
        /// The obsolete short names share values with the full ones, so Err == Error is true.
        /// </summary>
        public enum LogType
        {
            Error = 0,
            Warning = 1,
            Information = 2,
            Debug = 3,
            [Obsolete]
            Err = 0,
            [Obsolete]
            Warn = 1,
            [Obsolete]
            Info = 2,
        }
    }
}
