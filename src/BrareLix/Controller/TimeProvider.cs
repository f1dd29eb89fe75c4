/*
 * Supplies server time by adding a stored tick offset to the local UTC clock, and defines
 * time-unit constants. SetServerTime records the offset whenever a server time arrives.
 * GetServersNow and GetServerDay depend on that offset and return plain local UTC until
 * SetServerTime is called.
 */
using System;

namespace BrareLix.Controller {

  public static class TimeProvider {
    
    /// <summary>
    /// The conversion between ticks and microseconds
    /// </summary>
    public const long TICKS_PER_MICROSECONDS = 10;

    /// <summary>
    /// The conversion between microseconds and milliseconds
    /// </summary>
    public const long MICROSECONDS_IN_MILISECOND = 1000;

    /// <summary>
    /// The conversion between milliseconds and seconds
    /// </summary>
    public const long MILISECONDS_IN_SECOND = 1000;

    /// <summary>
    /// The conversion between seconds in minutes
    /// </summary>
    public const long SECONDS_IN_MINUTE = 60;

    /// <summary>
    /// The conversion between minutes and hours
    /// </summary>
    public const long MINUTES_IN_HOUR = 60;

    /// <summary>
    /// The conversion between hours and days
    /// </summary>
    public const long HOURS_IN_DAY = 24;

    public const long DAY_PER_WEEK = 7;

    public const long DAY_PER_MONTH = 30;

    public const long DAY_PER_YEAR = 365;

    /// <summary>
    /// number of ticks per day
    /// </summary>
    public const long TICKS_PER_DAY = TICKS_PER_MICROSECONDS
        * MICROSECONDS_IN_MILISECOND
        * MILISECONDS_IN_SECOND
        * SECONDS_IN_MINUTE
        * MINUTES_IN_HOUR
        * HOURS_IN_DAY;

    /// <summary>
    /// Ten million ticks per second; on the same scale TICKS_PER_DAY works out to 864,000,000,000.
    /// </summary>
    public const long TICKS_IN_SECOND = TICKS_PER_MICROSECONDS
        * MICROSECONDS_IN_MILISECOND
        * MILISECONDS_IN_SECOND;

    public static bool IsSynchingTime = false;

    /// <summary>
    /// The number of ticks to add to the client time to get the equivalent server time.
    /// </summary>
    private static long ServerClientTimeOffset = 0;

    /// <summary>
    /// To call when getting the server time. Synchronizes the client timer to the server timer.
    /// </summary>
    /// <param name="pServerTime"></param>
    public static void SetServerTime(DateTime pServerTime) {
      // Example: a server 5 s ahead of the local clock gives an offset of 50,000,000 ticks, which
      // GetServersNow adds back.
      ServerClientTimeOffset = pServerTime.Ticks - DateTime.UtcNow.Ticks;
    }

    public static void AdvanceSeconds(int seconds) {
    }

    /// <summary>
    /// Gets the current date and time as known by the server, synthesized from the local
    /// clock and the last known offset to the server.
    /// </summary>
    /// <returns></returns>
    public static DateTime GetServersNow() {
      // Current date and time synthesized from local machine results in a time zone of UTC/GMT.
      return DateTime.UtcNow.AddTicks(ServerClientTimeOffset);
    }

    /// <summary>
    /// Whole days since DateTime tick zero, in server time. The count changes at midnight UTC.
    /// </summary>
    public static long GetServerDay() {
      return GetServersNow().Ticks / TICKS_PER_DAY;
    }
  }
}
