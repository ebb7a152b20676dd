namespace TransaqConnector
{
    /// <summary>
    /// Connection type.
    /// </summary>
    public enum TransaqConnectionType
    {
        /// <summary>
        /// Real.
        /// </summary>
        Real,
        /// <summary>
        /// HFT.
        /// </summary>
        HFT,
        /// <summary>
        /// Demo.
        /// </summary>
        Demo,
    }

    /// <summary>
    /// Log Level type.
    /// </summary>
    public enum TransaqLogLevel
    {
        /// <summary>
        /// Log Level value: 1.
        /// </summary>
        Minimum = 1,
        /// <summary>
        /// Log Level value: 2.
        /// </summary>
        Normal = 2,
        /// <summary>
        /// Log Level value: 3.
        /// </summary>
        Maximum = 3,
    }
}
