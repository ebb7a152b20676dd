/*
 * Converts between strings and other forms: it transliterates Cyrillic to Latin, formats strings,
 * dumps an object's public properties through reflection, and converts between strings and UTF-8
 * byte buffers. The two static tables are read-only lookups: ToLatin uses the letter map, and
 * ReflectionToString uses the type list to decide when to stop recursing. The fixed-length
 * ToByteArray pads with zero bytes, and GetString treats the first zero byte as the end of the
 * text, so the two form a round trip for fixed-size buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace OBVENO.Common
{
	/// <summary>
	/// Extensions для типа string
	/// </summary>
	public static class StringExtensions
	{
		#region Static and constant fields

		/// <summary>
		/// Types that ReflectionToString prints as a single value instead of walking their
		/// properties. The string type is listed so its text is printed directly and is not treated
		/// as a collection of chars.
		/// </summary>
		private static readonly Type[] _primitiveTypes =
			new[]
			{
				typeof(Int32),
				typeof(Int64),
				typeof(UInt32),
				typeof(string),
				typeof(Boolean),
				typeof(DateTime),
				typeof(double),
				typeof(decimal)
			};
		/// <summary>
		/// Each Cyrillic letter maps to one to three Latin letters, so the output can be longer
		/// than the input. Any character without a key is copied unchanged by ToLatin.
		/// </summary>
		private static readonly Dictionary<Char, string> RusLatDictionary = new Dictionary<char, string>
																			{
																				{'А', "A"},
																				{'Б', "B"},
																				{'В', "V"},
																				{'Г', "G"},
																				{'Д', "D"},
																				{'Е', "E"},
																				{'Ж', "Zh"},
																				{'З', "Z"},
																				{'И', "I"},
																				{'Й', "J"},
																				{'К', "K"},
																				{'Л', "L"},
																				{'М', "M"},
																				{'Н', "N"},
																				{'О', "O"},
																				{'П', "P"},
																				{'Р', "R"},
																				{'С', "S"},
																				{'Т', "T"},
																				{'У', "U"},
																				{'Ф', "F"},
																				{'Х', "Kh"},
																				{'Ц', "Ts"},
																				{'Ч', "Ch"},
																				{'Ш', "Sh"},
																				{'Щ', "Sch"},
																				{'Ъ', "Ie"},
																				{'Ё', "Jo"},
																				{'Ь', "Ie"},
																				{'Ю', "Ju"},
																				{'Я', "Ja"},
																				{'а', "a"},
																				{'б', "b"},
																				{'в', "v"},
																				{'г', "g"},
																				{'д', "d"},
																				{'е', "e"},
																				{'ж', "zh"},
																				{'з', "z"},
																				{'и', "i"},
																				{'й', "j"},
																				{'к', "k"},
																				{'л', "l"},
																				{'м', "m"},
																				{'н', "n"},
																				{'о', "o"},
																				{'п', "p"},
																				{'р', "r"},
																				{'с', "s"},
																				{'т', "t"},
																				{'у', "u"},
																				{'ф', "f"},
																				{'х', "kh"},
																				{'ц', "ts"},
																				{'ч', "ch"},
																				{'ш', "sh"},
																				{'щ', "sch"},
																				{'ъ', "ie"},
																				{'ё', "jo"},
																				{'ь', "ie"},
																				{'ю', "ju"},
																				{'я', "ja"}
																			};

		#endregion

		#region Extension methods

		/// <summary>
		/// Конвертировать строку в латиницу
		/// </summary>
		/// <param name="value">Старка</param>
		/// <returns>Строка на латинице</returns>
		public static string ToLatin(this string value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			// The capacity is only a size hint, and the builder grows when the output exceeds it.
			// For example, "Щука" gives capacity 4 (4.8 truncated) and output "Schuka" of 6 chars.
			var builder = new StringBuilder((int)(value.Length * 1.2));
			foreach (var c in value)
			{
				if (RusLatDictionary.TryGetValue(c, out var letter))
					builder.Append(letter);
				else
					builder.Append(c);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Аналог string.Format
		/// </summary>
		/// <param name="format">Формат строки</param>
		/// <param name="args">Аргументы</param>
		/// <returns>Строка</returns>
		public static string Put(this string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException("format");
			// string.Format throws FormatException when a placeholder index is past the end of
			// args.
			return string.Format(format, args);
		}

		/// <summary>
		/// Вывести значения всех свойств объекта
		/// </summary>
		/// <typeparam name="T">class</typeparam>
		/// <param name="instance">Объект</param>
		/// <returns>Строковое представление</returns>
		public static string ReflectionToString<T>(this T instance)
			where T : class
		{
			if (instance == null)
				return string.Empty;
			var type = instance.GetType();
			// A top-level value of a listed type gives " Value = x\n" with no braces.
			if (type.IsPrimitive || _primitiveTypes.Contains(type))
				return string.Format(" Value = {0}\n", instance);
			try
			{
				// Properties whose value is null are dropped here. An indexed property makes
				// GetValue throw, and the catch then empties the whole result.
				var props = type
					.GetProperties(BindingFlags.Public | BindingFlags.Instance)
					.Where(k => k.GetValue(instance, null) != null)
					.ToList();

				var items = props
					.Select(property =>
					{
						var objectType = property.PropertyType;
						var propertyValue = property.GetValue(instance, null);

						if (objectType.IsPrimitive || _primitiveTypes.Contains(objectType))
							return $" {property.Name} = {propertyValue}\n";

						// A nested object that is not a collection is dumped recursively through
						// its own properties.
						if (!(propertyValue is System.Collections.IEnumerable enumerable))
							return $" {property.Name} = {ReflectionToString(propertyValue)}\n";

						var objects = enumerable.Cast<object>().ToArray();
						// An empty collection returns null, and the Where below drops it, so the
						// property does not appear.
						if (objects.Length > 0)
							return $" {property.Name} = {{{string.Join(",", objects.Select(ReflectionToString))}}}\n";
						return null;
					})
					.Where(s => s != null)
					.ToArray();
				// For Id=5 and Name="A", the result is "{ Id = 5\n,  Name = A\n}". An object with
				// no printable properties gives an empty string.
				return items.Length != 0 ? $"{{{string.Join(", ", items)}}}" : string.Empty;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Конвертирует строку в массив байт
		/// </summary>
		/// <param name="value">Строка</param>
		/// <param name="length">Длина</param>
		/// <returns>Массив байт</returns>
		public static byte[] ToByteArray(this string value, int length)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			// The result is exactly length bytes, and unused bytes stay zero. For example, "ab"
			// with length 4 gives 61 62 00 00. GetBytes throws ArgumentException if the UTF-8 form
			// does not fit, and each Cyrillic letter takes 2 bytes.
			var bytes = new byte[length];
			Encoding.UTF8.GetBytes(value, 0, value.Length, bytes, 0);
			return bytes;
		}

		/// <summary>
		/// Конвертирует строку в массив байт
		/// </summary>
		/// <param name="value">Строка</param>
		/// <returns>Массив байт</returns>
		public static byte[] ToByteArray(this string value)
		{
			// A whitespace-only string such as " " also yields an empty array, not its encoded
			// bytes.
			if (string.IsNullOrWhiteSpace(value))
				return new byte[0];

			return Encoding.UTF8.GetBytes(value);
		}

		/// <summary>
		/// Конвертирует массив байт в строку
		/// </summary>
		/// <param name="value">Массив байт</param>
		/// <param name="length">Длона строки</param>
		/// <returns>Строка из массива байт</returns>
		public static string GetString(this byte[] value, int length)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			// A zero length gives null, not an empty string.
			if (length == 0)
				return null;
			// Only the first length bytes are searched, and IndexOf throws if length exceeds the
			// array. For example, 61 62 00 63 with length 4 stops at index 2 and gives "ab".
			var zeroIndex = Array.IndexOf(value, (byte)0, 0, length);
			zeroIndex = zeroIndex == -1 ? length : Math.Min(zeroIndex, length);
			return Encoding.UTF8.GetString(value, 0, zeroIndex);
		}

		#endregion
	}
}
