using System;
using System.Windows;

namespace OBVENO.View
{
	/// <summary>
	/// Saved bounds, state and custom settings of a <see cref="StyledWindow"/> (see Save/Load).
	/// </summary>
	[Serializable]
	public class StyledWindowSettings
	{
		public string WindowType { get; set; }
		public double Top { get; set; }
		public double Left { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public WindowState WindowState { get; set; }
		public bool Topmost { get; set; }
		public WindowPlacementPosition WindowPosition { get; set; }
		/// <summary>JSON of the window's <see cref="IStyledWindowSettings"/>.</summary>
		public string Settings { get; set; }
		/// <summary>Assembly-qualified name of the type in <see cref="Settings"/>.</summary>
		public string SettingsType { get; set; }
	}
}
