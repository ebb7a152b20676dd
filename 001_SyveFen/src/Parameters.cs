/*
 * Contracts for layout items, chart windows and tape windows, covering saving, layout naming,
 * panel control, labels, placement and close callbacks.
 */
using SyveFen;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Layouts;
using SyveFen.NewTape;

public interface ILayoutItem
{
    string LayoutName { get; set; }
    void Save();
    void RenameLayout(string newName);
    void ApplyLayout(string layoutName);
}

/// <summary>
/// Both LayoutName and Save also appear in ILayoutItem, so one class can implement both interfaces
/// with a single member for each.
/// </summary>
public interface IChartWindow
{
    void Save();
    void Activate();
    void Show();
    /// <summary>
    /// Panels are addressed by int index in this method and in the two panel methods after it.
    /// </summary>
    void SetPanelState(int panelIndex, bool state);
    void SetPanelPosition(int panelIndex, int position);
    void ClosePanel(int panelIndex);
    void Refresh();
    ChartWindowSetting GetSettings();
    bool LinkedModeSelectorVisibility { get; set; }
    bool OnTop { get; set; }
    ChartTemplate ChartTemplate { get; set; }
    string Caption { get; set; }
    /// <summary>
    /// The label can be set either through this property or through SetInstrumentLabel.
    /// </summary>
    string InstrumentLabel { get; set; }
    void SetInstrumentLabel(string name);

    string TimeFrameLabel { get; set; }
    string LayoutName { get; set; }
    bool isDisposed { get; }
    void Dispose();
    void Restore();

    int TopPosition { get; }
    int LeftPosition { get; }

    /// <summary>
    /// Each of these two methods takes an Action with no arguments.
    /// </summary>
    void AddClosingHandler(System.Action closeAction);
    void AddSnapShotWindow(System.Action closeAction);
}

public interface ITapeWindow
{
    ChartWindows.Instrument2 Instrument { get; set; }
    void ApplySettings(SmartTapeFiltersSettings tapeHotkeys, TapeAlertSettings tapeAlertSettings) ;
    void SetTitle(string title);
    void SetSymbolLabel(string label);
}
