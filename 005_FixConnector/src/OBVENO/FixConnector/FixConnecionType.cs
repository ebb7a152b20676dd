namespace OBVENO.FixConnector
{
    /// <summary>
    /// The value selects the BeginString and the parser used by Connect.
    /// </summary>
    public enum FixConnecionType
    {
        Obveno,
        Cts,
        TradingTechnologies,
        Quik,
    }
}
