namespace OBVENO.Types
{
	/// <summary>
	/// Base of the JSON requests sent to the sign-up service.
	/// </summary>
	public class JsonBaseRequest
	{
		public string Method;
		public int id;
	}

	/// <summary>
	/// Base of the JSON responses of the sign-up service.
	/// </summary>
	public class JsonBaseResponse
	{
		public int id;
	}
}
