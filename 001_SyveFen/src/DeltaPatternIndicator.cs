using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;

/// <summary>The delta pattern study its settings build (DeltaPatternSettings.GetPanel): its candles, name and settings.</summary>
public sealed class DeltaPatternIndicator : Indicator
{
    public DeltaPatternIndicator(CandleCreator candleCreator, string name, DeltaPatternSettings settings) : base(candleCreator, name)
    {
        Settings = settings.Clone();
    }
}
