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
        Acceptor = 4,
        // 001's names: Single is Cts (one session over stunnel), Dual is TradingTechnologies (two sessions).
        Single = Cts,
        Dual = TradingTechnologies,
    }
}
