/*
 * Wraps an exception with extra text; Log.Write adds that text to the entry and logs the inner
 * exception in its place.
 */
using System;

namespace Alnotor
{
    public class AdvancedLogInfoException : Exception
    {
        string _additionalInfo;

        public string AdditionalInfo { get { return _additionalInfo; } }

        /// <summary>
        /// originalException must not be null, because its Message is read in the base call.
        /// </summary>
        public AdvancedLogInfoException(string additionalInfo, Exception originalException)
            : base(originalException.Message, originalException)
        {
            _additionalInfo = additionalInfo;
        }
    }

}
