// The commissions dialog (opened by the main window, read by the hub's CommissionTracker): a commission per lot for each instrument class, kept in settings storage.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OBVENO.Common;
using OBVENO.View;

namespace ChartWindows
{
	public sealed class OwnedDialogTwo : StyledWindow
	{
		private const string StorageName = "Commissions";

		/// <summary>Commission per lot by instrument class (the hub reads it by this name as its volume multiplier).</summary>
		public static Dictionary<string, decimal> TickSizes = new Dictionary<string, decimal>();

		public sealed class Row
		{
			public string Class { get; set; }
			public decimal Commission { get; set; }
		}

		private readonly ObservableCollection<Row> rows;

		public OwnedDialogTwo()
		{
			rows = new ObservableCollection<Row>(TickSizes.Select(p => new Row { Class = p.Key, Commission = p.Value }));
			Button ok = new Button { Content = "OK", IsDefault = true };
			ok.Click += (s, e) => { Apply(rows); DialogResult = true; };
			DockPanel panel = new DockPanel();
			DockPanel.SetDock(ok, Dock.Bottom);
			panel.Children.Add(ok);
			panel.Children.Add(new DataGrid { ItemsSource = rows, CanUserAddRows = true });
			Content = panel;
		}

		/// <summary>Keeps the rows that name a class and a positive commission, and saves them.</summary>
		public static void Apply(IEnumerable<Row> edited)
		{
			TickSizes = edited.Where(r => !string.IsNullOrWhiteSpace(r.Class) && r.Commission > 0).GroupBy(r => r.Class).ToDictionary(g => g.Key, g => g.Last().Commission);
			SettingsStorage.Save(StorageName, string.Empty, JSONHelper.Serialize(TickSizes));
		}

		public static void Load()
		{
			string json = SettingsStorage.Load(StorageName, string.Empty);
			TickSizes = string.IsNullOrEmpty(json) ? new Dictionary<string, decimal>() : JSONHelper.Deserialize<Dictionary<string, decimal>>(json) ?? new Dictionary<string, decimal>();
		}
	}
}
