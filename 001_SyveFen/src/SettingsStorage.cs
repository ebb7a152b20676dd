using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using OBVENO.Types;
using OBVENO.View;
using SyveFen;

/// <summary>
/// The program's data folder: settings, templates and layouts as text files (folder/name under the root),
/// with the small time, font and cursor helpers the screens share.
/// </summary>
public static class SettingsStorage
{
	/// <summary>Root of every stored file.</summary>
	public static string RootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SyveFen");

	/// <summary>The folder under the root (the root itself for an empty name), created when missing.</summary>
	public static string GetDataPath(string folder = "")
	{
		string path = string.IsNullOrEmpty(folder) ? RootFolder : Path.Combine(RootFolder, folder);
		Directory.CreateDirectory(path);
		return path;
	}

	public static void EnsureDirectories() => Directory.CreateDirectory(RootFolder);

	public static void Save(string name, string folder, string value) => File.WriteAllText(Path.Combine(GetDataPath(folder), name), value ?? string.Empty);

	public static void Save(string name, string value) => Save(name, string.Empty, value);

	public static Task SaveAsync(string name, string folder, string value) => Task.Run(() => Save(name, folder, value));

	/// <summary>The stored text, or an empty string when nothing was stored under this name (as the callers test).</summary>
	public static string Load(string name, string folder = "")
	{
		string path = Path.Combine(GetDataPath(folder), name);
		return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
	}

	public static void SaveLines(string name, string folder, string[] lines) => File.WriteAllLines(Path.Combine(GetDataPath(folder), name), lines);

	public static string[] LoadLines(string name, string folder)
	{
		string path = Path.Combine(GetDataPath(folder), name);
		return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
	}

	public static void Delete(string name, string folder) => File.Delete(Path.Combine(GetDataPath(folder), name));

	/// <summary>The start of the bar holding this time: whole minutes of the timeframe, whole days from a day up.</summary>
	public static DateTime Floor(DateTime time, TF timeFrame)
	{
		int minutes = (int)timeFrame;
		if (minutes >= 1440)
			return time.Date;
		long step = TimeSpan.TicksPerMinute * Math.Max(1, minutes);
		return new DateTime(time.Ticks - time.Ticks % step, time.Kind);
	}

	/// <summary>The time axis' label format.</summary>
	public static string GetTimeFormat(TimeVisualType type, bool isDaily, bool isTimeFrame)
	{
		switch (type)
		{
			case TimeVisualType.YearMonthDay: return "yyyy.MM.dd";
			case TimeVisualType.DayMonthYearHourMinSec: return "dd.MM.yyyy HH:mm:ss";
			case TimeVisualType.HourMin: return "HH:mm";
			case TimeVisualType.HourMinSec: return "HH:mm:ss";
			case TimeVisualType.HourMinSecMillisec: return "HH:mm:ss.fff";
			default: return isDaily ? "dd.MM.yy" : isTimeFrame ? "HH:mm" : "HH:mm:ss";
		}
	}

	/// <summary>The font, made smaller when its line is higher than the row.</summary>
	public static Font FitFont(Font font, int rowHeight, Graphics g)
	{
		float height = g.MeasureString("0", font).Height;
		return height <= rowHeight || rowHeight <= 0 ? font : new Font(font.FontFamily, Math.Max(1f, font.Size * rowHeight / height), font.Style);
	}

	[DllImport("user32.dll")]
	private static extern bool GetCursorPos(out POINT point);

	public static POINT GetCursorPosition()
	{
		GetCursorPos(out POINT point);
		return point;
	}

	/// <summary>Update information: { newest version x100, blocked }. No update server is asked here.</summary>
	public static object[] GetServerInfo() => new object[] { 0, false };

	/// <summary>Offline logins are not granted here.</summary>
	public static bool IsOfflineLogin(string login) => false;

	/// <summary>The unlock a non-full account needs is not granted here.</summary>
	public static bool IsReady() => false;
}
