namespace OBVENO.Types
{
	/// <summary>
	/// Base of the JSON requests sent to the sign-up service.
	/// </summary>
	public class JsonBaseRequest
	{
	}

	/// <summary>
	/// Base of the JSON responses of the sign-up service.
	/// </summary>
	public class JsonBaseResponse
	{
	}
}
