namespace OBVENO.QuikConnector
{
    /// <summary>
    /// Connection state reported for the transaction channel.
    /// </summary>
    public enum Trans2QuikState
    {
        Connected,
        Disconnected
    }
}
