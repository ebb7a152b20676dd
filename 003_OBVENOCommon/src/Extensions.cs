using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace OBVENO.Common
{
	/// <summary>
	/// Общие extension-методы: вызов делегатов, словари, invariant-строки и числа, WPF.
	/// </summary>
	public static class Extensions
	{
		#region SafeInvoke

		// Null-safe only: a handler's exception reaches the caller.
		public static void SafeInvoke(this Action handler) => handler?.Invoke();

		public static void SafeInvoke<T>(this Action<T> handler, T arg) => handler?.Invoke(arg);

		public static void SafeInvoke<T1, T2>(this Action<T1, T2> handler, T1 arg1, T2 arg2) => handler?.Invoke(arg1, arg2);

		public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> handler, T1 arg1, T2 arg2, T3 arg3) => handler?.Invoke(arg1, arg2, arg3);

		public static void SafeInvoke<T1, T2, T3, T4, T5>(this Action<T1, T2, T3, T4, T5> handler, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5) => handler?.Invoke(arg1, arg2, arg3, arg4, arg5);

		#endregion

		#region Dictionaries

		/// <summary>
		/// Returns the value for key, first adding create(key) when the key is absent.
		/// </summary>
		public static TValue SafeGet<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> create)
		{
			if (!dictionary.TryGetValue(key, out var value))
				dictionary.Add(key, value = create(key));
			return value;
		}

		/// <summary>
		/// SafeGet under a lock on the dictionary itself, for a plain dictionary shared between threads.
		/// </summary>
		public static TValue SafeGetSync<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> create)
		{
			lock (dictionary)
				return dictionary.SafeGet(key, create);
		}

		/// <summary>
		/// The value for key, or default when the key is absent.
		/// </summary>
		public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			dictionary.TryGetValue(key, out var value);
			return value;
		}

		/// <summary>
		/// TryGetValue under a lock on the dictionary itself.
		/// </summary>
		public static TValue TryGetValueSync<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			lock (dictionary)
				return dictionary.TryGetValue(key);
		}

		/// <summary>
		/// Removes key and returns its value, or default when the key is absent.
		/// </summary>
		public static TValue TryGetAndRemove<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			if (dictionary.TryGetValue(key, out var value))
				dictionary.Remove(key);
			return value;
		}

		/// <summary>
		/// A snapshot of selector over the entries, taken under a lock on the dictionary.
		/// </summary>
		public static TResult[] SyncGet<TKey, TValue, TResult>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, TResult> selector)
		{
			lock (dictionary)
			{
				var result = new List<TResult>(dictionary.Count);
				foreach (var pair in dictionary)
					result.Add(selector(pair));
				return result.ToArray();
			}
		}

		#endregion

		#region Invariant conversions

		public static string ToInvString(this object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

		/// <summary>
		/// Equality of two strings under the invariant culture, ignoring case.
		/// </summary>
		public static bool CompareInv(this string value, string other) => string.Compare(value, other, StringComparison.InvariantCultureIgnoreCase) == 0;

		public static long ToLong(this string value) => long.Parse(value, CultureInfo.InvariantCulture);

		public static decimal ToDecimal(this string value) => decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);

		public static bool IsNanOrInfinity(this double value) => double.IsNaN(value) || double.IsInfinity(value);

		#endregion

		#region WPF

		/// <summary>
		/// Queues the action on the dispatcher's thread; it never runs inline.
		/// </summary>
		public static void GuiAsync(this Dispatcher dispatcher, Action action) => dispatcher.BeginInvoke(action);

		/// <summary>
		/// Binds the element's property to path on source.
		/// </summary>
		public static BindingExpressionBase SetBinding(this FrameworkElement element, DependencyProperty property, object source, string path) => element.SetBinding(property, new Binding(path) { Source = source });

		/// <summary>
		/// Binds the element's property to path on source through a converter.
		/// </summary>
		public static BindingExpressionBase SetBinding(this FrameworkElement element, DependencyProperty property, object source, string path, IValueConverter converter) => element.SetBinding(property, new Binding(path) { Source = source, Converter = converter });

		#endregion
	}
}
