namespace OBVENO.Types
{
	/// <summary>
	/// Market a big trade was printed on.
	/// </summary>
	public enum Markets
	{
		UNKNOWN
	}
}
