namespace Alnotor
{
    /// <summary>
    /// The caller's logger settings, kept by Log.Initialize in Log.LoggerSettings.
    /// </summary>
    public interface ILoggerSettings
    {
    }
}
