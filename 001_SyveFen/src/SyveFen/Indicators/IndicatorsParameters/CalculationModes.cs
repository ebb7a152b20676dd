/*
 * Indicator options: modes for the above-ask and below-bid calculation, and input sources from
 * OHLC prices to MaxVolume and MaxTick.
 */
namespace SyveFen.Indicators.IndicatorsParameters
{
    public enum AboveAskBelowBidCalculationMode
    {
        AboveAsk_BelowBid,
        Buys_LMT_Sells_LMT,
        Delta_AB_Spoof,
    }

    public enum InputType
    {
        Open,
        High,
        Low,
        Close,
        MaxVolume,
        MaxTick
    }
}
