/*
 * Keeps the user's favourite instruments as a list that is restored from and saved to settings
 * under the "Favorites" key as a JSON array of names. The constructor loads the stored names,
 * falls back to a built-in default list when the stored value is empty, and resolves each name
 * against AppSession.Instruments. SaveFavourites writes the list back, using NameCode for
 * continuous entries and Name otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ChartWindows;

internal sealed class FavouritesManager
{
	private List<Instrument2> favourites;

	public List<Instrument2> FavouriteInstruments
	{
		get
		{
			return favourites;
		}
		set
		{
			favourites = value;
		}
	}

	public List<Instrument2> Instruments
	{
		get
		{
			return AppSession.Instruments;
		}
	}

	public FavouritesManager()
	{
		string p = null;
		List<string> names = new List<string>();
		try
		{
			string stored = SettingsStorage.Load("Favorites", string.Empty);
			p = stored;
			if (p == string.Empty)
			{
				p = "[\"ESZ3.CME\", \"NQZ3.CME\", \"BTCQ3.CME\"]";
			}
			List<string> loaded = OBVENO.Common.JSONHelper.Deserialize<List<string>>(p);
			names = loaded;
		}
		catch (Exception ex)
		{
			// A load or parse failure is only logged and leaves names as the empty list, so no
			// favourites are loaded.
			OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message);
		}
		if (names == null)
		{
			names = new List<string>();
		}
		favourites = new List<Instrument2>();
		foreach (string name in from e in names
			where e != null
			select e)
		{
			// Names without a dot are matched by exact Name, and names with no match are dropped.
			if (!name.Contains("."))
			{
				Instrument2 instrument = (from e in Instruments
					where e.Name == name
					select e).FirstOrDefault();
				if (instrument != null)
				{
					favourites.Add(instrument);
				}
				continue;
			}
			// For "AB.XYZ" the dot is at 2, so this takes 2 characters from index 3, giving "XY".
			string classCode = name.Substring(name.IndexOf('.') + 1, name.Length - name.IndexOf('.') - 2);
			Instrument2 template = (from e in Instruments
				where e.Class == classCode && e.IsCurrent
				select e).FirstOrDefault();
			if (template != null)
			{
				// The continuous entry is rebuilt from the first instrument of that class with IsCurrent
				// set.
				Instrument2 continuous = Instrument2.CreateInstance(template);
				continuous.Continuous = true;
				continuous.CopyFrom(template);
				favourites.Add(continuous);
			}
		}
	}

	public void SaveFavourites()
	{
		List<string> names = (from instrument in favourites
			select GetStorageName(instrument)).ToList();
		SettingsStorage.Save("Favorites", string.Empty, OBVENO.Common.JSONHelper.Serialize(names));
	}

	private static string GetStorageName(Instrument2 e)
	{
		if (e.Continuous)
		{
			return e.NameCode;
		}
		return e.Name;
	}
}
