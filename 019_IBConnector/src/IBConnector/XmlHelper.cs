using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace IBConnector
{
	internal static class XmlHelper
	{
		/// <summary>
		/// Reads the allocation profiles of the FA XML, in the form AllocationProfile.ToXmlString
		/// writes: Profile elements with ProfName, Type and ListOfAllocations of Acct/Amount.
		/// </summary>
		public static List<T> ParseFAInformation<T>(string xml) where T : AllocationProfile
		{
			var result = new List<T>();
			foreach (var p in XDocument.Parse(xml).Descendants("Profile"))
			{
				var profile = (T)Activator.CreateInstance(typeof(T), (string)p.Element("ProfName"), int.Parse((string)p.Element("Type") ?? "0", CultureInfo.InvariantCulture));
				profile.Allocations.AddRange(p.Descendants("Allocation").Select(a =>
					new Allocation((string)a.Element("Acct"), double.Parse((string)a.Element("Amount"), CultureInfo.InvariantCulture))));
				result.Add(profile);
			}
			return result;
		}
	}

	internal static class CollectionHelper
	{
		/// <summary>As 001's CollectionChecks.HasItems: null throws instead of reading as empty.</summary>
		public static bool HasItems<T>(List<T> value)
		{
			if (value == null) throw new ArgumentNullException();
			return value.Count != 0;
		}
	}
}
