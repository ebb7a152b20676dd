/*
 * Shows and applies a tape window's settings. Colors, filters and alerts are edited in property
 * grids, and a markets list is built from EcnExtensions.Markets. The constructor accepts either
 * TapeColorSettings or WPFTapeColorSettings and sets one of the two fields; later code picks
 * between them by testing colorSettings for null. Apply writes the checkbox state and the disabled
 * markets into those objects, passes filters and alerts to the tape window, then swaps in copies.
 * Profile names are file names from a data folder. Save As and Delete ask for confirmation, then
 * change the tape window's title or symbol label.
 */
namespace ChartWindows
{
	using SyveFen;
	using SyveFen.NewTape;
	using OBVENO.DataFeedsCore;
	using OBVENO.Types;
	using OBVENO.View;
	using OBVENO.View.WPFMessageBox;
	using System;
	using System.Collections.Generic;
	using System.CodeDom.Compiler;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Markup;

	public sealed class TapeSettingsWindow : StyledWindow, IComponentConnector
	{
		private readonly ITapeWindow tapeWindow;
		/// <summary>
		/// Only one of this field and the next is non-null; the exact-type check in the constructor
		/// chooses which.
		/// </summary>
		private readonly TapeColorSettings colorSettings;
		private readonly WPFTapeColorSettings wpfColorSettings;
		/// <summary>
		/// Replaced by a copy after each Apply, so later grid edits no longer touch the object the
		/// tape window received.
		/// </summary>
		private SmartTapeFiltersSettings filtersSettings;
		private TapeAlertSettings alertSettings;
		internal TapeSettingsWindow RootWindow;
		internal TabControl SettingsTabs;
		internal TabItem ColorsTab;
		internal Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid ColorsGrid;
		internal TabItem FiltersTab;
		internal Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid FiltersGrid;
		internal CheckBox CumulativeTicksCheckBox;
		internal TabItem MarketsTab;
		internal ListView MarketsList;
		internal TabItem AlertsTab;
		internal Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid AlertsGrid;
		internal TabItem ConnectionTab;
		internal ComboBox ProfilesCombo;
		internal Button DeleteButton;
		internal Button SaveAsButton;
		internal Button ApplyButton;
		internal Button ResetButton;
		internal Button CancelButton;
		private bool contentLoaded;

		/// <summary>
		/// Holds one descriptor per known market, sorted by short name; their Enabled flags become
		/// DisabledMarkets on Apply.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<MarketDescriptor> marketsSettings = new ObservableCollection<MarketDescriptor>();

		public TapeSettingsWindow(object colorSettings, SmartTapeFiltersSettings filtersSettings, ITapeWindow tapeWindow, TapeAlertSettings alertSettings)
		{
			// The markup's bindings, such as MarketsSettings, resolve against this window.
			base.DataContext = this;
			this.alertSettings = alertSettings;
			this.InitializeComponent();
			this.filtersSettings = filtersSettings;
			// Tests the exact type: a subclass of TapeColorSettings falls to the other branch and
			// is cast to WPFTapeColorSettings. A null argument fails at GetType.
			if(colorSettings.GetType() == typeof(TapeColorSettings))
			{
				this.colorSettings = (TapeColorSettings)colorSettings;
			}
			else
			{
				this.wpfColorSettings = (WPFTapeColorSettings)colorSettings;
			}
			// ShowCumulativeTicks is edited through this checkbox and written back only on Apply.
			this.CumulativeTicksCheckBox.IsChecked = new bool?(filtersSettings.ShowCumulativeTicks);
			this.ColorsGrid.SelectedObject = colorSettings;
			this.FiltersGrid.SelectedObject = filtersSettings;
			this.AlertsGrid.SelectedObject = alertSettings;
			this.tapeWindow = tapeWindow;
			this.LoadProfiles();
			// Markets are ordered by short name (Item1), with Item2 as the full name. A market is
			// enabled unless its short name is in the color settings' DisabledMarkets.
			foreach(KeyValuePair<int, Tuple<string, string>> market in System.Linq.Enumerable.OrderBy<KeyValuePair<int, Tuple<string, string>>, string>(EcnExtensions.Markets, (KeyValuePair<int, Tuple<string, string>> pair) => pair.Value.Item1)) 
			{
				bool enabled;
				if(this.colorSettings != null)
				{
					enabled = !this.colorSettings.DisabledMarkets.Contains(market.Value.Item1);
				}
				else
				{
					enabled = !this.wpfColorSettings.DisabledMarkets.Contains(market.Value.Item1);
				}
				ObservableCollection<MarketDescriptor> markets = this.marketsSettings;
				MarketDescriptor descriptor = new MarketDescriptor();
				descriptor.Id = market.Key;
				descriptor.MarketName = market.Value.Item1;
				descriptor.MarketFullName = market.Value.Item2;
				descriptor.Enabled = enabled;
				markets.Add(descriptor);
			}
			// Hidden whenever an instrument is set that is not both a Future and of America type;
			// with no instrument the tab stays visible. An America stock, for example, hides it.
			if(tapeWindow.Instrument != null && (tapeWindow.Instrument.SecType != SecType.Future || tapeWindow.Instrument.InstrumentType != InstrumentType.America))
			{
				this.MarketsTab.Visibility = Visibility.Collapsed;
			}
		}

		[DataMember]
		public System.Collections.ObjectModel.ObservableCollection<MarketDescriptor> MarketsSettings
		{
			get
			{
				return this.marketsSettings;
			}
			set
			{
				this.marketsSettings = value;
			}
		}

		private void ApplyButton_Click(object sender, RoutedEventArgs e)
		{
			bool? isChecked = this.CumulativeTicksCheckBox.IsChecked;
			// Reading Value requires the checkbox to hold true or false; a null state throws.
			this.filtersSettings.ShowCumulativeTicks = isChecked.Value;
			// Short names of unchecked markets. Two unchecked markets give a two-item list that
			// replaces the previous DisabledMarkets entirely.
			List<string> disabledMarkets = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select<MarketDescriptor, string>(System.Linq.Enumerable.Where<MarketDescriptor>(this.marketsSettings, (MarketDescriptor market) => !market.Enabled), (MarketDescriptor market) => market.MarketName));
			if(this.colorSettings != null)
			{
				this.colorSettings.DisabledMarkets = disabledMarkets;
			}
			else
			{
				this.wpfColorSettings.DisabledMarkets = disabledMarkets;
			}
			// Colors are not passed; their changes reach the caller only through the object given
			// to the constructor.
			this.tapeWindow.ApplySettings(this.filtersSettings, this.alertSettings);
			// The grids now edit copies, so later changes need another Apply to reach the tape
			// window.
			this.filtersSettings = this.filtersSettings.GetCopy();
			this.alertSettings = this.alertSettings.GetCopy();
			this.FiltersGrid.SelectedObject = this.filtersSettings;
			this.AlertsGrid.SelectedObject = this.alertSettings;
		}

		private void SaveAsButton_Click(object sender, RoutedEventArgs e)
		{
			// The prompt is a resource format filled with the combo text; any answer but Yes
			// leaves the window open.
			MessageBoxResult result = WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.mkx(), this.ProfilesCombo.Text), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);
			if(result != MessageBoxResult.Yes)
			{
				return;
			}
			// The tape window's title becomes the combo text plus a looked-up suffix, and then
			// this window closes.
			this.tapeWindow.SetTitle(this.ProfilesCombo.Text + ResourceStrings.LookupString(-1879457970));
			base.Close();
		}

		private void LoadProfiles()
		{
			// Any failure, such as a missing folder, leaves the combo as far as it was filled,
			// with no message shown.
			try
			{
				// Items are rebuilt from scratch on each load.
				this.ProfilesCombo.Items.Clear();
				string directory = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879457997));
				string[] files = Directory.GetFiles(directory);
				string[] array = files;
				for(int index = 0; index < array.Length; index++)
				{
					string file = array[index];
					// Each file becomes one entry without its extension; a file a.xml shows as a.
					string profileName = Path.GetFileNameWithoutExtension(file);
					this.ProfilesCombo.Items.Add(profileName);
				}
				// The first profile is preselected when any exist; otherwise nothing is selected.
				if(this.ProfilesCombo.Items.Count > 0)
				{
					this.ProfilesCombo.SelectedIndex = 0;
				}
			}
			catch
			{
			}
		}

		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			MessageBoxResult result = WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.mld(), this.ProfilesCombo.Text), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);
			if(result != MessageBoxResult.Yes)
			{
				return;
			}
			// On Yes the symbol label is set to the combo text plus the same suffix that Save As
			// uses, and the window stays open.
			this.tapeWindow.SetSymbolLabel(this.ProfilesCombo.Text + ResourceStrings.LookupString(-1879457970));
		}

		private void RootWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// The two checks are independent. Return applies with null event args, which
			// ApplyButton_Click never reads.
			if(e.Key == System.Windows.Input.Key.Escape)
			{
				base.Close();
			}
			if(e.Key == System.Windows.Input.Key.Return)
			{
				this.ApplyButton_Click(sender, null);
			}
		}

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if(this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.LookupString(-1879458019), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		/// <summary>
		/// Each id from 1 to 18 stores its named element. Ids 1 and 14 to 18 also attach handlers,
		/// and Reset and Cancel use inline ones.
		/// </summary>
		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch(connectionId)
			{
			case 1:
				this.RootWindow = (TapeSettingsWindow)target;
				this.RootWindow.KeyDown += new KeyEventHandler(this.RootWindow_KeyDown);
				return;
			case 2:
				this.SettingsTabs = (TabControl)target;
				return;
			case 3:
				this.ColorsTab = (TabItem)target;
				return;
			case 4:
				this.ColorsGrid = (Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid)target;
				return;
			case 5:
				this.FiltersTab = (TabItem)target;
				return;
			case 6:
				this.FiltersGrid = (Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid)target;
				return;
			case 7:
				this.CumulativeTicksCheckBox = (CheckBox)target;
				return;
			case 8:
				this.MarketsTab = (TabItem)target;
				return;
			case 9:
				this.MarketsList = (ListView)target;
				return;
			case 10:
				this.AlertsTab = (TabItem)target;
				return;
			case 11:
				this.AlertsGrid = (Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid)target;
				return;
			case 12:
				this.ConnectionTab = (TabItem)target;
				return;
			case 13:
				this.ProfilesCombo = (ComboBox)target;
				return;
			case 14:
				this.DeleteButton = (Button)target;
				this.DeleteButton.Click += new RoutedEventHandler(this.DeleteButton_Click);
				return;
			case 15:
				this.SaveAsButton = (Button)target;
				this.SaveAsButton.Click += new RoutedEventHandler(this.SaveAsButton_Click);
				return;
			case 16:
				this.ApplyButton = (Button)target;
				this.ApplyButton.Click += new RoutedEventHandler(this.ApplyButton_Click);
				return;
			case 17:
				this.ResetButton = (Button)target;
				this.ResetButton.Click += delegate(object sender, RoutedEventArgs args)
				{
					// Reset changes only the tape window's symbol label; the settings objects keep
					// their values.
					this.tapeWindow.SetSymbolLabel(ResourceStrings.LookupString(-1879458001));
				};
				return;
			case 18:
				this.CancelButton = (Button)target;
				this.CancelButton.Click += delegate(object sender, RoutedEventArgs args)
				{
					// Closing does not undo grid edits: before the first Apply the grids edit the
					// caller's objects directly.
					base.Close();
				};
				return;
			}
			this.contentLoaded = true;
		}
	}
}
