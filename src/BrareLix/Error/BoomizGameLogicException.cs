/*
 * Game-logic exception deriving from BrarelixCustomException, with the three standard Exception
 * constructors passed straight through.
 */
using System;

namespace BrareLix.Error
{
    public class BoomizGameLogicException : BrarelixCustomException
    {
        public BoomizGameLogicException()
        {
        }

        public BoomizGameLogicException(string message) : base(message)
        {
        }

        public BoomizGameLogicException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
