/*
 * Neither method reads its arguments or keeps state, so calls need no order and repeated or
 * interleaved calls behave alike.
 */
namespace BrareLix.Plugins.WSA
{
    public class WSANotification
    {
        public WSANotification()
        {
        }

        /// <summary>
        /// Cancel a notification
        /// </summary>
        /// <param name="pID">identifier</param>
        /// <returns>False if an error occurs</returns>
        public bool Cancel(string pID)
        {
            // pID is never read, so an unknown, empty or null identifier still returns true.
            return true;
        }

        /// <summary>
        /// Create notification
        /// </summary>
        /// <param name="pId">identifier in order to override</param>
        /// <param name="pTag">identifier in order to clear all notifications with this tag</param>
        /// <param name="pText">notification text</param>
        /// <param name="pTicks">ticks in milliseconds. Long.MaxValue stands for forever</param>
        /// <returns>False if an error occurs</returns>
        public bool Create(string pId, string pTag, string pText, long pTicks)
        {
            // No argument is checked or stored, so a negative pTicks, a repeated pId or a null
            // pText returns the same true.
            return true;
        }
    }
}
