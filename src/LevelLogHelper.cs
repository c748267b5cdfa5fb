/*
 * Turns level names from settings into LevelLog values and decides which log types a level filters
 * out.
 */
using System.Collections.Generic;
namespace Alnotor
{
    public class LevelLogHelper
    {
        public const string KEY_NAME_LOGLEVEL = "logLevel";
        public const LevelLog LEVEL_LOG_DEFAULT = LevelLog.All;

        private static Dictionary<string, LevelLog> _levelLogNames;

        /// <summary>
        /// Matches against the enum names without regard to case, so "errorwarning" works. On null,
        /// empty or unknown text it returns false and leaves levelLog as ErrorWarning.
        /// </summary>
        public static bool TryParseLevelLog(string value, out LevelLog levelLog)
        {
            levelLog = LevelLog.ErrorWarning;

            if (string.IsNullOrEmpty(value))
                return false;

            // The name table is built on the first call and reused after that. It is shared only
            // once full.
            if (_levelLogNames == null)
            {
                string[] levelLogNames = System.Enum.GetNames(typeof(LevelLog));
                Dictionary<string, LevelLog> names = new Dictionary<string, LevelLog>();

                foreach (string name in levelLogNames)
                {
                    LevelLog ll = (LevelLog)System.Enum.Parse(typeof(LevelLog), name);
                    names.Add(name.ToLower(), ll);
                }
                _levelLogNames = names;
            }

            string llText = value.ToLower();
            if (_levelLogNames.ContainsKey(llText))
            {
                levelLog = _levelLogNames[llText];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when an entry of this type should be dropped. Fatal and Error keep only
        /// errors, ErrorWarning keeps errors and warnings, and All drops only Debug; for any other
        /// level nothing is dropped. Example: ErrorWarning with Information returns true.
        /// </summary>
        public static bool Ignore(LevelLog level, Log.LogType type)
        {
            switch (level)
            {
                case LevelLog.Fatal:
                case LevelLog.Error:
                    return type != Log.LogType.Error;

                case LevelLog.ErrorWarning:
                    return type != Log.LogType.Error && type != Log.LogType.Warning;

                case LevelLog.All:
                    return type == Log.LogType.Debug;
            }

            return false;
        }
    }
}
