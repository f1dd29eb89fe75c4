/*
 * Exception for invalid engine settings; the constructor prefixes every message with a fixed
 * bracketed tag.
 */
using System;

namespace Willow.Error
{
    public class WillowSettingsException : Exception
    {
        /// <summary>
        /// Like any message, this text gets the tag prefix when passed in.
        /// </summary>
        public const string CONTROLLER_ASSET_ERROR = "Controller asset not found exception";

        public WillowSettingsException(string message) : base("[WillowSettingsException] " + message)
        {
        }
    }
}
