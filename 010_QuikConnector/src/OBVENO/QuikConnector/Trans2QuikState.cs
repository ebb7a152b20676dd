namespace OBVENO.QuikConnector
{
    /// <summary>
    /// Connection state reported for the transaction channel. Connected means the library reached
    /// the terminal; LoggedIn means the terminal reached its server.
    /// </summary>
    public enum Trans2QuikState
    {
        Connected,
        Disconnected,
        LoggedIn
    }
}
