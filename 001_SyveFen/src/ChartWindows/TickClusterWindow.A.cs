namespace ChartWindows
{
	public sealed partial class TickClusterWindow
	{
		/// <summary>A linked window follows its chart to another instrument.</summary>
		public void UpdateInstrument(Instrument2 instrument, bool isContinuous)
		{
			this.instrument = instrument;
			Title = instrument?.Name;
			cluster.AttachDataSource(instrument);
		}
	}
}
