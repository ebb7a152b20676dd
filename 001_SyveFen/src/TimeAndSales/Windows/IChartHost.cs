namespace TimeAndSales.Windows
{
    /// <summary>A window that belongs to a layout: shown only while its layout is the current one.</summary>
    public interface IChartHost
    {
        string GetLayoutName();
        void ApplyLayout(string name);
    }

    /// <summary>A window that takes the instrument picked in an InstrumentWindow.</summary>
    public interface IChartHost2
    {
        void SelectionChanged(ChartWindows.Instrument2 selected, bool reconnected);
    }

    /// <summary>Marks a window that follows its chart's events.</summary>
    public interface IChartEvents
    {
    }
}
