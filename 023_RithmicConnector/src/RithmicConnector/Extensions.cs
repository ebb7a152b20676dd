/*
 * Adds extension methods that let threads share a List<T> by locking on the list instance itself
 * with Monitor for each single operation. Copying, adding, clearing, searching and membership
 * checks then run one at a time for callers that all go through these methods. Each method passes
 * lockTaken by ref to Monitor.Enter, and its finally block calls Exit only when the lock was
 * actually acquired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace RithmicConnector;

public static class Extensions
{
	/// <summary>
	/// Returns a new list holding the current elements via GetRange(0, Count), so callers can
	/// enumerate without holding the lock. An empty list yields an empty copy.
	/// </summary>
	public static List<T> SafeCopy<T>(this List<T> list)
	{
		List<T> tokenStore = null;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(tokenStore = list, ref lockTaken);
			return list.GetRange(0, list.Count);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(tokenStore);
			}
		}
	}

	public static void SafeAdd<T>(this List<T> list, T obj)
	{
		List<T> tokenStore = null;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(tokenStore = list, ref lockTaken);
			list.Add(obj);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(tokenStore);
			}
		}
	}

	public static void SafeClear<T>(this List<T> list)
	{
		List<T> tokenStore = null;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(tokenStore = list, ref lockTaken);
			list.Clear();
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(tokenStore);
			}
		}
	}

	/// <summary>
	/// The predicate runs while the lock is held. With no match the result is default(T).
	/// </summary>
	public static T SafeFirstOrDefault<T>(this List<T> list, Func<T, bool> predicate)
	{
		List<T> tokenStore = null;
		bool lockTaken = false;
		T result;
		try
		{
			Monitor.Enter(tokenStore = list, ref lockTaken);
			result = list.FirstOrDefault(predicate);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(tokenStore);
			}
		}
		return result;
	}

	public static bool SafeContains<T>(this List<T> list, T obj)
	{
		List<T> tokenStore = null;
		bool lockTaken = false;
		bool result;
		try
		{
			Monitor.Enter(tokenStore = list, ref lockTaken);
			result = list.Contains(obj);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(tokenStore);
			}
		}
		return result;
	}

	/// <summary>
	/// Check and add happen inside one lock, so two threads cannot both add the same item.
	/// </summary>
	public static void SafeAddIfNotContains<T>(this List<T> list, T obj)
	{
		List<T> tokenStore = null;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(tokenStore = list, ref lockTaken);
			if (!list.Contains(obj))
			{
				list.Add(obj);
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(tokenStore);
			}
		}
	}
}
