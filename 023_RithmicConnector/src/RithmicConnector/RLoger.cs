/*
 * Appends timestamped text lines to a log file, but only when a settings file's text equals an
 * expected resolved string. A missing or unreadable file leaves logging off. When active, the
 * constructor creates the log directory and bumps a shared counter. AddLog writes under a
 * per-instance lock and swallows every error.
 */
using System;
using System.IO;
using System.Threading;

namespace RithmicConnector;

public class RLoger
{
	/// <summary>
	/// Static, so it counts active instances across the process. Each line records the value at
	/// write time.
	/// </summary>
	private static int cnt;

	private bool isActive;

	private readonly object blocker = new object();

	static RLoger()
	{
	}

	public RLoger()
	{
		try
		{
			string text = File.ReadAllText(StringResolver.GetString(1191226012));
			if (text == StringResolver.GetString(1191225995))
			{
				isActive = true;
			}
		}
		catch
		{
		}
		try
		{
			if (isActive)
			{
				if (!Directory.Exists(StringResolver.GetString(1191225990)))
				{
					Directory.CreateDirectory(StringResolver.GetString(1191225990));
				}
				cnt++;
			}
		}
		catch
		{
		}
	}

	public void AddLog(string text)
	{
		bool lockTaken = false;
		object obj = null;
		try
		{
			if (!isActive)
			{
				return;
			}
			Monitor.Enter(obj = blocker, ref lockTaken);
			// The file name comes from the current time in a resolved format, so writes with the
			// same formatted time append to one file.
			string path = StringResolver.GetString(1191225990) + DateTime.Now.ToString(StringResolver.GetString(1191226024)) + StringResolver.GetString(1191226073);
			using StreamWriter streamWriter = new StreamWriter(path, append: true);
			streamWriter.WriteLine(string.Format(StringResolver.GetString(1191226068), DateTime.Now, cnt, text));
		}
		catch
		{
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(obj);
			}
		}
	}
}
