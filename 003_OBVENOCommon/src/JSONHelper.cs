using System;
using Newtonsoft.Json;

namespace OBVENO.Common
{
	/// <summary>
	/// JSON (de)serialization of settings and messages. Entries of lists typed by a base class or interface
	/// (drawing objects, indicator settings, connections) carry their own type, so they read back as saved.
	/// </summary>
	public static class JSONHelper
	{
		private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

		public static string Serialize<T>(T value) => JsonConvert.SerializeObject(value, typeof(T), Settings);

		public static string Serialize(object value, Type type) => JsonConvert.SerializeObject(value, type, Settings);

		public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

		public static T Deserialize<T>(string json, Type type) => (T)JsonConvert.DeserializeObject(json, type, Settings);
	}
}
