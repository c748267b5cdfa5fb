namespace Alnotor
{
    /// <summary>
    /// How much Log keeps; LevelLogHelper.Ignore says which entries each level drops.
    /// </summary>
    public enum LevelLog
    {
        Fatal,
        Error,
        ErrorWarning,
        All,
        /// <summary>
        /// Keeps everything, Debug entries too.
        /// </summary>
        Debug,
    }
}
