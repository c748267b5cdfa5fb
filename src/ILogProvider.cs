using System;

namespace Alnotor
{
    /// <summary>
    /// Receives the entries that Log passes on. FileLogger is the default; a caller may set its
    /// own on Log.Provider.
    /// </summary>
    public interface ILogProvider
    {
        void Write(string additionText, Exception ex, Log.LogType logType);

        void ProcessMessage(string message, bool stackTrace);

        void Shutdown();
    }
}
