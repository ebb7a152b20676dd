using System;
using Newtonsoft.Json;

namespace OBVENO.Common
{
	/// <summary>
	/// JSON (de)serialization of settings and messages.
	/// </summary>
	public static class JSONHelper
	{
		public static string Serialize<T>(T value) => JsonConvert.SerializeObject(value, typeof(T), null);

		public static string Serialize(object value, Type type) => JsonConvert.SerializeObject(value, type, null);

		public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);

		public static T Deserialize<T>(string json, Type type) => (T)JsonConvert.DeserializeObject(json, type);
	}
}
