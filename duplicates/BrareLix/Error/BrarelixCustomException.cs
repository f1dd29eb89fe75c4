/*
 * Common base for the game's errors; each constructor just forwards to the matching
 * System.Exception constructor.
 */
using System;

namespace BrareLix.Error
{
    public class BrarelixCustomException : Exception
    {

        public BrarelixCustomException()
        {}

        public BrarelixCustomException(
            string message )
            : base(message)
        {}

        /// <summary>
        /// Wraps a caught exception, exposing it through InnerException.
        /// </summary>
        public BrarelixCustomException(
            string message,
            Exception innerException )
            : base(message,
                   innerException)
        {}
    }
}
