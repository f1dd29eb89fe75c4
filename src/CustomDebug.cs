using System;
using System.Collections.Generic;
/// <summary>
/// For the slave-side debugging editor utility.
/// </summary>
public static class CustomDebug
{
	/// <summary>
	/// To Store the debug text
	/// </summary>
	public static List<string> ConsoleData;

	/// <summary>
	/// Initialize the ring buffer with a fixed size.
	/// </summary>
	static CustomDebug()
	{
		ConsoleData = new List<string>(128);
	}

	private static void Add(string entry)
	{

		Add(entry.Split('\n'));
	}

	private static void Add(string[] entries)
	{
		if (entries.Length > ConsoleData.Capacity)
		{
			string[] tail = new string[ConsoleData.Capacity];
			Array.Copy(entries, entries.Length - tail.Length, tail, 0, tail.Length);
			entries = tail;
		}
		if (entries.Length + ConsoleData.Count > ConsoleData.Capacity)
			ConsoleData.RemoveRange(0, Math.Min(ConsoleData.Count, entries.Length + ConsoleData.Count - ConsoleData.Capacity));
		ConsoleData.AddRange(entries);
	}


	/// <summary>
	/// Directly log to the console, temporary log in the ringbuffer for network transfer.
	/// </summary>
	/// <param name="message">Message.</param>
	public static void Log(object message)
	{
		Add(string.Format("{0}", message.ToString()));
		Console.WriteLine(message);
	}

	/// <summary>
	/// Directly log to the console, temporary log in the ringbuffer for network transfer.
	/// </summary>
	/// <param name="message">Message.</param>
	public static void LogError(object message)
	{
		Add(string.Format("<color=red>{0}</color>", message.ToString()));
		Console.Error.WriteLine(message);
	}

	/// <summary>
	/// Directly log to the console, temporary log in the ringbuffer for network transfer.
	/// </summary>
	/// <param name="message">Message.</param>
	public static void LogErrorFormat(string message, params object[] args)
	{
		Add(string.Format("<color=red>{0}</color>", string.Format(message, args)));
		Console.Error.WriteLine(message, args);
	}

	/// <summary>
	/// Directly log to the console, temporary log in the ringbuffer for network transfer.
	/// </summary>
	/// <param name="format">Message.</param>
	public static void LogFormat(string format, params object[] args)
	{
		Log(string.Format(format, args));
	}

	/// <summary>
	/// Directly log to the console, temporary log in the ringbuffer for network transfer.
	/// </summary>
	/// <param name="message">Message.</param>
	public static void LogWarning(object message)
	{
		Add(string.Format("<color=yellow>{0}</color>", message.ToString()));
		Console.WriteLine(message);
	}

	/// <summary>
	/// Directly log to the console, temporary log in the ringbuffer for network transfer.
	/// </summary>
	/// <param name="format">Message.</param>
	public static void LogWarningFormat(string format, params object[] args)
	{
		LogWarning(string.Format(format, args));
	}
}
