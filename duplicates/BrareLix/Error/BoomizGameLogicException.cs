/*
 * Every constructor forwards its arguments unchanged to BrarelixCustomException, so handlers that
 * catch that base type also receive these errors.
 */
using System;

namespace BrareLix.Error
{
    public class BoomizGameLogicException : BrarelixCustomException
    {
        public BoomizGameLogicException()
        {}

        public BoomizGameLogicException(
            string message )
            : base(message)
        {}

        public BoomizGameLogicException(
            string message,
            Exception innerException )
            : base(message,
                   innerException)
        {}
    }
}
