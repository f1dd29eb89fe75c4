/*
 * Keeps the offset between server time and the device's UTC clock and derives an estimate of the
 * server's current time and day from it. It also supplies the tick-based unit constants used by
 * the remaining-time formatter. The offset is one static value shared by all callers; until
 * SetServerTime runs it is zero, so server time equals device UTC.
 */
using System;
using UnityEngine;
using BrareLix.Tools;
using BrareLix.Core;

namespace BrareLix.Core
{
    /// <summary>
    /// Time provider mainly update server to client's time offset and calculate server's time
    /// </summary>
    public static class TimeProvider
    {
        //Time definition
        public const long TICKS_PER_MICROSECONDS = 10;
        public const long MICROSECONDS_IN_MILISECOND = 1000;
        public const long MILISECONDS_IN_SECOND = 1000;
        public const long SECONDS_IN_MINUTE = 60;
        public const long MINUTES_IN_HOUR = 60;
        public const long HOURS_IN_DAY = 24;
        public const long DAY_PER_WEEK = 7;
        public const long DAY_PER_MONTH = 30;
        public const long DAY_PER_YEAR = 365;
        /// <summary>
        /// 24 × 60 × 60 seconds at 10,000,000 ticks per second.
        /// </summary>
        public const long TICKS_PER_DAY = TimeSpan.TicksPerDay;
        public const long TICKS_IN_SECOND = TimeSpan.TicksPerSecond;

        static long ServerClientTimeOffset;

        public static bool IsSynchingTime = false;

        /// <summary>
        /// Set the server's time, which is anchored to the system's current time.
        /// </summary>
        /// <param name="pServerTime">Current time at the server</param>
        public static void SetServerTime(DateTime pServerTime)
        {
            // Example: a server five minutes ahead of device UTC gives an offset of 3,000,000,000
            // ticks (300 s × 10,000,000), which GetServersNow adds back. Because the offset is
            // measured against the device clock at this moment, later changes to that clock shift
            // the estimate.
            ServerClientTimeOffset = pServerTime.Ticks - DateTime.UtcNow.Ticks;
        }

        public static void AdvanceSeconds(int seconds)
        {
        }

        /// <summary>
        /// Get an approximation of the current in the server's time based on the system's current time
        /// </summary>
        /// <returns>Server's time now</returns>
        public static DateTime GetServersNow()
        {
            return DateTime.UtcNow.AddTicks(ServerClientTimeOffset);
        }

        /// <summary>
        /// Get the number of day since the creation of the world
        /// </summary>
        public static long GetServerDay()
        {
            // Counts whole days since DateTime.MinValue in estimated server time, so the value
            // goes up by one each time that time passes midnight.
            return GetServersNow().Ticks / TICKS_PER_DAY;
        }
    }
}
