/*
 * Holds a filter type and a regular expression, and checks the expression.
 */
using System;
using System.Text.RegularExpressions;

namespace Alnotor
{
    public class LoggerFilterSettings
    {
        public LoggerFilterType FilterType { get; set; }
        public string RegEx { get; set; }

        /// <summary>
        /// Returns false for a null or empty pattern, or for one that Regex rejects with an
        /// ArgumentException.
        /// </summary>
        public bool IsValidRegex()
        {
            if (string.IsNullOrEmpty(RegEx))
                return false;

            try
            {
                Regex.Match("", RegEx);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }
    }
}
