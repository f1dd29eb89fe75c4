/*
 * Exception for a missing custom configuration; the message constructor prefixes
 * "[MissingCustomConfigException]" with no separating space.
 */
namespace BrareLix.Error
{
    public class MissingCustomConfigException : BrarelixCustomException
    {
        public MissingCustomConfigException()
        {
        }

        public MissingCustomConfigException(string message) : base("[MissingCustomConfigException]" + message)
        {
        }
    }
}
