namespace SyveFen
{
	/// <summary>
	/// A spread tape window's saved bounds, layout, instrument name and tape settings (as its window reads and writes them).
	/// </summary>
	public class SpreadTapeWindowSettings
	{
		public string LayoutName = ResourceStrings.LookupString(-1879447386);

		public string instrument = string.Empty;

		public TapeLimitSettings settings = new TapeLimitSettings(string.Empty);

		public double Left, Top, Width, Height;
	}
}
