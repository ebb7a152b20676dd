namespace OBVENO.SbeConnector.IR
{
	/// <summary>
	/// Required 0, Optional 1, Constant 2, matching PresenceCodec without its null 255.
	/// </summary>
	public enum Presence
	{
		// Field presence namespace Constants: REQUIRED, OPTIONAL and CONSTANT
		Required, Optional, Constant
	}
}
