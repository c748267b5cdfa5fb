namespace Alnotor
{
    /// <summary>
    /// The kind of a LoggerFilterSettings filter.
    /// </summary>
    public enum LoggerFilterType
    {
    }
}
