/*
 * Base exception for the game's own errors; its constructors pass their arguments to
 * System.Exception, and the other error types here derive from it.
 */
using System;

namespace BrareLix.Error
{
    public class BrarelixCustomException : Exception
    {
        public BrarelixCustomException()
        {
        }

        public BrarelixCustomException(string message) : base(message)
        {
        }

        public BrarelixCustomException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
