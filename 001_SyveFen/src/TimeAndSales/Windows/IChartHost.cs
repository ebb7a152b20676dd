namespace TimeAndSales.Windows
{
    /// <summary>A window that belongs to a layout: shown only while its layout is the current one.</summary>
    public interface IChartHost
    {
        string GetLayoutName();
        void ApplyLayout(string name);
    }

    /// <summary>Marks a window that follows its chart's events.</summary>
    public interface IChartEvents
    {
    }
}
