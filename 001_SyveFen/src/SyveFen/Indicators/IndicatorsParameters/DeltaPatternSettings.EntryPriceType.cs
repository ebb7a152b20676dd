namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed partial class DeltaPatternSettings
    {
        /// <summary>Price a pattern's entry is taken from.</summary>
        public enum EntryPriceType
        {
            OpenOfTheCommonDeltaCell
        }
    }
}
