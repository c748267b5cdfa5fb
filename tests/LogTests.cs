/*
 * These tests exercise the static Log against real files in a fresh temporary folder for each
 * test. They cover the daily numbered file name and its rollover, the second copy, level parsing
 * and filtering, and the layout of exception reports. They also cover the hooks
 * (AdvancedInfoLogProvider, WriteLogEvent, Provider), the messages trace, and the order of
 * shutdown steps. Init reinitialises Log for every test, and Dispose clears the statics the tests
 * change before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace Alnotor.Tests
{
    /// <summary>
    /// Log keeps its state in statics, so these tests run one after another, each initialised to
    /// its own temporary folder.
    /// </summary>
    [Collection("Log")]
    public class LogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder name.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "logtests_" + Guid.NewGuid().ToString("N"));

        public LogTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // These statics outlive the test instance, so they are reset here. Otherwise a
            // replaced provider or second file would leak into the next test.
            Log.Provider = null;
            Log.SecondFilePath = "";
            AdvancedInfoLogProvider.Instance = null;
            Directory.Delete(dir, true);
        }

        string Init(string logLevel = "All")
        {
            // reinitialize is required because an earlier test has already initialised Log. The
            // returned FilePath is the derived daily numbered name, not the path passed in.
            Log.Initialize(Path.Combine(dir, "setup.log"), reinitialize: true, logLevel: logLevel);
            return Log.FilePath;
        }

        static string Read(string path)
        {
            // A file that was never created reads as empty, so the DoesNotContain checks still
            // hold when nothing was written.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void WritesEachFormToTheDailyNumberedFile()
        {
            string path = Init();
            // For example, "setup.log" becomes "setup_" plus the current date as dd_MM_yyyy plus
            // "_1.log" in the same folder.
            Assert.Equal(Path.Combine(dir, "setup_" + DateTime.Now.ToString("dd_MM_yyyy") + "_1.log"), path);

            Log.Write("plain");
            Log.Write("warned", Log.LogType.Warning);
            Log.Write(new InvalidOperationException("failed"));
            // WriteNullReference returns true and writes "<name> == null!" only when the object is
            // null. A non-null object returns false and writes nothing, which is why "present"
            // must be absent.
            Assert.False(Log.WriteNullReference("", new object(), "present"));
            Assert.True(Log.WriteNullReference("", null, "missing"));
            Log.LockTimeout("timed out", new TimeoutException("lock"));

            string text = Read(path);
            // Each entry is a millisecond timestamp and its upper-case type on one line, then the
            // text on the next.
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\d{3} INFORMATION\r?\nplain", text);
            Assert.Contains("WARNING\r\nwarned", text);
            Assert.Contains("ERROR\r\n", text);
            Assert.Contains("failed", text);
            Assert.Contains("missing == null!", text);
            Assert.DoesNotContain("present", text);
            Assert.Contains("timed out", text);
            Assert.Contains("Current thread ID: ", text);

            // A bare name with no folder still yields a path that contains "Alnotor" and ends in
            // ".log".
            Log.Initialize("setup", reinitialize: true);
            Assert.EndsWith(".log", Log.FilePath);
            Assert.Contains("Alnotor", Log.FilePath);
        }

        [Fact]
        public void RollsOverToTheNextNumberAtTheSizeLimit()
        {
            string first = Init();
            // One byte under FILE_SIZE_BYTE_MAX keeps the same name. Reaching exactly the limit
            // moves FilePath to "_2.log" even without a write, so reading FilePath checks the
            // current size.
            using (FileStream full = File.Create(first))
                full.SetLength(Log.FILE_SIZE_BYTE_MAX - 1);
            Assert.Equal(first, Log.FilePath);

            using (FileStream full = File.OpenWrite(first))
                full.SetLength(Log.FILE_SIZE_BYTE_MAX);
            Assert.EndsWith("_2.log", Log.FilePath);

            Log.Write("after rollover");
            Assert.Contains("after rollover", Read(Log.FilePath));
        }

        [Fact]
        public void WritesTheSecondFileToo()
        {
            string first = Init();
            // The second file gets the same date-and-number suffix as the main one.
            Log.SecondFilePath = Path.Combine(dir, "copy.log");
            Log.Write("twice");

            Assert.EndsWith("copy_" + DateTime.Now.ToString("dd_MM_yyyy") + "_1.log", Log.SecondFilePath);
            Assert.Contains("twice", Read(first));
            Assert.Contains("twice", Read(Log.SecondFilePath));
        }

        [Fact]
        public void ParsesLevelNamesInAnyCase()
        {
            LevelLog level;
            // Parsing ignores case. On failure the out value is ErrorWarning, as the "verbose"
            // case shows.
            Assert.True(LevelLogHelper.TryParseLevelLog("ERRORwarning", out level));
            Assert.Equal(LevelLog.ErrorWarning, level);
            Assert.True(LevelLogHelper.TryParseLevelLog("Debug", out level));
            Assert.Equal(LevelLog.Debug, level);
            Assert.False(LevelLogHelper.TryParseLevelLog("verbose", out level));
            Assert.Equal(LevelLog.ErrorWarning, level);
            Assert.False(LevelLogHelper.TryParseLevelLog(null, out level));
        }

        /// <summary>
        /// The letters are the entry types that must survive. An unknown level name behaves like
        /// ErrorWarning, All drops only Debug, and Debug keeps everything.
        /// </summary>
        [Theory]
        [InlineData("fatal", "E")]
        [InlineData("unknown", "EW")]
        [InlineData("All", "EWI")]
        [InlineData("debug", "EWID")]
        public void KeepsWhatTheLevelAllows(string logLevel, string kept)
        {
            string path = Init(logLevel);
            Log.Write("E-entry", Log.LogType.Error);
            Log.Write("W-entry", Log.LogType.Warning);
            Log.Write("I-entry", Log.LogType.Information);
            // A message starting with "#Debug" is recorded with the DEBUG type.
            Log.Write("#Debug D-entry");

            string text = Read(path);
            foreach (string type in new[] { "E", "W", "I", "D" })
                Assert.Equal(kept.Contains(type), text.Contains(type + "-entry"));
            if (kept.Contains("D"))
                Assert.Contains("DEBUG\r\n#Debug D-entry", text);
        }

        [Fact]
        public void DebugSwitchesBetweenAllAndFatal()
        {
            // At level "error", Debug reads false. Setting it true keeps Information entries, and
            // setting it false again drops them while errors still pass.
            string path = Init("error");
            Assert.False(Log.Debug);

            Log.Debug = true;
            Assert.True(Log.Debug);
            Log.Write("info kept");

            Log.Debug = false;
            Log.Write("dropped");
            Log.Write("error kept", Log.LogType.Error);

            string text = Read(path);
            Assert.Contains("info kept", text);
            Assert.DoesNotContain("dropped", text);
            Assert.Contains("error kept", text);
        }

        /// <summary>
        /// The exception is really thrown so that its stack trace, Source and TargetSite are filled
        /// in for the report.
        /// </summary>
        static Exception Thrown(Func<Exception> make)
        {
            try
            {
                throw make();
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        [Fact]
        public void ReportsTheExceptionWithItsInnerChain()
        {
            string path = Init();
            Exception deepest = Thrown(() => new ArgumentException("bad value", "count"));
            Exception middle = Thrown(() => new IOException("io failed", deepest));
            // Builds a three-level chain. Each inner exception is printed one tab deeper than its
            // parent, with an "--INNER EXCEPTION--" header.
            Log.Write("context", Thrown(() => new InvalidOperationException("outer", middle)));

            string text = Read(path);
            Assert.Contains("ERROR\r\nADDITION TEXT:\tcontext\r\n", text);
            Assert.Contains("MESSAGE:\touter STACK TOP: ", text);
            Assert.Contains("TYPE:\t\tSystem.InvalidOperationException\r\n", text);
            Assert.Contains("SOURCE:\t\t", text);
            Assert.Contains("TARGETSITE:\t", text);
            Assert.Contains("[STACK TRACE]\r\n\t\t", text);
            Assert.Contains("\r\n\t--INNER EXCEPTION--\r\n\tMESSAGE:\t\tio failed", text);
            Assert.Contains("\r\n\t\t--INNER EXCEPTION--\r\n\t\tMESSAGE:\t\t\tbad value", text);
            Assert.Contains("\t\tTYPE:\t\tSystem.ArgumentException\r\n", text);
            Assert.Contains("\t\tPARAMNAME:\tcount\r\n", text);
        }

        [Fact]
        public void ReportsLoaderExceptionsAndAdvancedInfo()
        {
            string path = Init();
            // The loader exceptions of a ReflectionTypeLoadException are reported as "--LOADER
            // EXCEPTION--" blocks.
            Log.Write("load", new ReflectionTypeLoadException(new Type[0], new Exception[] { new FileNotFoundException("no such assembly") }));
            Exception original = Thrown(() => new FormatException("wrapped"));
            // An AdvancedLogInfoException is not reported itself. Its message is appended to the
            // addition text after "\n\r", and its inner exception is reported in its place.
            Log.Write("wrapping", new AdvancedLogInfoException("extra details", original));

            string text = Read(path);
            Assert.Contains("\r\n\t--LOADER EXCEPTION--\r\n\tMESSAGE:\t\tno such assembly", text);
            Assert.Contains("ADDITION TEXT:\twrapping\n\rextra details\r\n", text);
            Assert.Contains("TYPE:\t\tSystem.FormatException\r\n", text);
            Assert.DoesNotContain("AdvancedLogInfoException", text);
        }

        /// <summary>
        /// Returns a fixed value so the appended "Core info:" text can be matched exactly.
        /// </summary>
        class CoreInfo : IAdvancedInfoLogProvider
        {
            public string CurrentAdditionalInfo { get { return "core 7"; } }
        }

        /// <summary>
        /// Records each call as a string, in call order, instead of writing a file.
        /// </summary>
        class Recorder : ILogProvider
        {
            public List<string> Calls = new List<string>();

            public void Write(string additionText, Exception ex, Log.LogType logType)
            {
                Calls.Add(logType + ":" + additionText);
            }

            public void ProcessMessage(string message, bool stackTrace)
            {
                Calls.Add("message:" + message);
            }

            public void Shutdown()
            {
                Calls.Add("shutdown");
            }
        }

        [Fact]
        public void HooksAddCoreInfoReceiveEventsAndReplaceTheFile()
        {
            string path = Init();
            AdvancedInfoLogProvider.Instance = new CoreInfo();
            List<string> events = new List<string>();
            Action<string> handler = events.Add;
            // The event is static, so the handler is removed in finally; otherwise it would keep
            // collecting in later tests.
            Log.WriteLogEvent += handler;
            try
            {
                Log.Write("hooked");
                Log.Write("to caller", Log.LogType.Warning);
                // From here on, entries go to the Recorder and not to the file. WriteLogEvent
                // still fires, which is why three events are counted.
                Log.Provider = new Recorder();
                Log.Write("diverted");
            }
            finally
            {
                Log.WriteLogEvent -= handler;
            }

            string text = Read(path);
            Assert.Contains("hooked\n\rCore info:core 7", text);
            Assert.DoesNotContain("diverted", text);
            Assert.Equal(3, events.Count);
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\d{3} WARNING\r\nto caller", events[1]);
            // The provider receives the addition text with the core info appended and a trailing
            // "\r\n".
            Assert.Equal(Log.LogType.Information + ":diverted\n\rCore info:core 7\r\n", ((Recorder)Log.Provider).Calls[0]);
        }

        /// <summary>
        /// writeMessages can never be turned off again, so this is the only test that turns it on.
        /// </summary>
        [Fact]
        public void TracesMessagesOnlyOnceEnabled()
        {
            // The path is set before the first Init, but ProcessMessage writes nothing until Log
            // is initialised with writeMessages true.
            Log.MessagesPath = Path.Combine(dir, "messages.log");
            Init();
            Log.ProcessMessage("too early");
            Assert.False(File.Exists(Log.MessagesPath));

            Log.Initialize(Path.Combine(dir, "setup.log"), reinitialize: true, writeMessages: true);
            Log.ProcessMessage("plain");
            Log.ProcessMessage("traced", true);

            string[] lines = File.ReadAllLines(Log.MessagesPath);
            Assert.Equal(2, lines.Length);
            // Each line holds the timestamp, the AppDomain id and the managed thread id, then an
            // optional parenthesised part and the message, all separated by "; ".
            string start = "; " + AppDomain.CurrentDomain.Id + "; " + System.Threading.Thread.CurrentThread.ManagedThreadId;
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\d{3}" + start + @"(\(.*\))?; plain$", lines[0]);
            Assert.Contains("; traced; Stack trace: ", lines[1]);
            Assert.Contains("LogTests::TracesMessagesOnlyOnceEnabled", lines[1]);
            // The appended stack trace starts at the caller, so no ProcessMessage frame appears in
            // it.
            Assert.DoesNotContain("::ProcessMessage", lines[1]);
            Log.MessagesPath = "";
        }

        [Fact]
        public void ShutdownWritesItsEntryThenStopsTheProvider()
        {
            Init();
            Recorder recorder = new Recorder();
            Log.Provider = recorder;
            // Shutdown first writes its own Information entry through the provider, then calls the
            // provider's Shutdown.
            Log.Shutdown();

            Assert.Equal(new[] { Log.LogType.Information + ":Вызвана остановка лога.", "shutdown" }, recorder.Calls);
        }

        [Fact]
        public void ChecksTheFilterPattern()
        {
            Assert.True(new LoggerFilterSettings { RegEx = "^Error: .+" }.IsValidRegex());
            Assert.False(new LoggerFilterSettings { RegEx = "(unclosed" }.IsValidRegex());
            // Settings with no pattern assigned do not count as a valid regex.
            Assert.False(new LoggerFilterSettings().IsValidRegex());
        }
    }
}
