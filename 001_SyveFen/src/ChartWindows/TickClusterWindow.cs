// The tick cluster window (called by the main window and the chart, written nowhere): a ClusterChart for one instrument.
using System.Windows.Forms.Integration;
using OBVENO.View;
using SyveFen;

namespace ChartWindows
{
	public sealed partial class TickClusterWindow : StyledWindow
	{
		private Instrument2 instrument;
		private readonly ClusterChart cluster = new ClusterChart();
		public readonly TickWindowSetting SavedState;

		public string LayoutName { get; set; } = MainWindow.CurrentLayout;

		public TickClusterWindow(Instrument2 instrument, TickWindowSetting setting)
		{
			this.instrument = instrument;
			SavedState = setting;
			Title = instrument?.Name;
			Content = new WindowsFormsHost { Child = cluster };
			cluster.MouseWheel += (s, e) => cluster.HandleWheel(e);
			if (setting == null)
				return;
			LayoutName = setting.LayoutName;
			Left = setting.location.X;
			Top = setting.location.Y;
			if (!setting.size.IsEmpty)
			{
				Width = setting.size.Width;
				Height = setting.size.Height;
			}
			cluster.MinVolume = setting.MinFilter;
			cluster.MaxVolume = setting.MaxFilter;
		}

		public void InitializeChart() => cluster.Initialize(instrument, this);

		public void UpdateChart() => cluster.Invalidate();

		/// <summary>Opened from a chart: the cluster follows that chart's instrument and visible range.</summary>
		public void LinkToChart(ChartWindow chart) => cluster.InitializeFromInstrument(chart);

		public void UpdateVisibility()
		{
			ShowInTaskbar = LayoutName == MainWindow.CurrentLayout;
			if (ShowInTaskbar) Show(); else Hide();
		}

		public void ApplyLayout(string layoutName)
		{
			LayoutName = layoutName;
			UpdateVisibility();
		}

		public new void Save() => UpdateVisibility();

		public TickWindowSetting GetSettings() => new TickWindowSetting
		{
			LayoutName = LayoutName,
			instrument = instrument.Name,
			location = new System.Drawing.Point((int)Left, (int)Top),
			size = new System.Drawing.Size((int)Width, (int)Height),
			MinFilter = cluster.MinVolume,
			MaxFilter = cluster.MaxVolume,
			settings = cluster.ColorSettings ?? new TickClusterColorSettings()
		};
	}

	public sealed partial class MainWindow
	{
		/// <summary>What a workspace load was asked to do with the windows and layouts already open.</summary>
		private sealed class LoadContext
		{
			public MainWindow Owner;
			public bool CloseExisting;
			public bool ClearExisting;
		}
	}
}
