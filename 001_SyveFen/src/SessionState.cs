/// <summary>
/// Holds a connection, a retry count and a message handler, each read and written through its own
/// get/set pair with no checks.
/// </summary>
internal sealed class SessionState
{
	private ConnectionInfo connection;

	private int retryCount;

	private ChartSourceBase messageHandler;

	public ConnectionInfo GetConnection()
	{
		return connection;
	}

	public void SetConnection(ConnectionInfo controlPanelForm)
	{
		connection = controlPanelForm;
	}

	public int GetRetryCount()
	{
		return retryCount;
	}

	public void SetRetryCount(int contentHeight)
	{
		retryCount = contentHeight;
	}

	public ChartSourceBase GetMessageHandler()
	{
		return messageHandler;
	}

	public void SetMessageHandler(ChartSourceBase timeAndSalesTable)
	{
		messageHandler = timeAndSalesTable;
	}
}
