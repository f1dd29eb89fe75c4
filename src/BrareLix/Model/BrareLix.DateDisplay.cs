/*
 * Bit flags choosing which time units, milliseconds through years, a date display shows.
 */
using System;

namespace BrareLix.Model
{
	[Flags]
	public enum DateDisplay
	{
		MilliSeconds = 1,
		Seconds = 2,
		Minutes = 4,
		Hours = 8,
		Days = 16,
		Weeks = 32,
		Month = 64,
		Years = 128,
	}
}
