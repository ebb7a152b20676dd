namespace ChartWindows
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using OBVENO.Common.Xaml;
    using OBVENO.View;
    using SyveFen;
    using SyveFen.NewTape;

    /// <summary>A tape window's own settings, as SaveSettings writes and LoadSettings reads them.</summary>
    [DataContract]
    public class WPFTapeSettings : IStyledWindowSettings
    {
        [DataMember] public List<ListViewColumnSettings> Columns { get; set; }
        [DataMember] public string Layout { get; set; }
        [DataMember] public TapeAlertSettings AlertSettings { get; set; }
        [DataMember] public WPFTapeColorSettings ColorSettings { get; set; }
        [DataMember] public SmartTapeFiltersSettings CalculationSettings { get; set; }
        [DataMember] public string InstrumentName { get; set; }
        [DataMember] public bool IsContinuous { get; set; }
    }
}
