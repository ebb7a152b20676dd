using System.Runtime.InteropServices;

namespace OBVENO.View
{
	/// <summary>
	/// Native RECT: left, top, right, bottom in that order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}
}
