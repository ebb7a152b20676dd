/*
 * Holds the list of canvas elements, which starts empty so callers can add without checking for
 * null.
 */
namespace SyveFen.Layouts
{
	using System.Collections.Generic;

	public class DesigningCanvasSettings
	{
		// Properties
		public List<DesigningCanvasElement> Elements { get; set; }

		// Constructors
		public DesigningCanvasSettings()
		{
			this.Elements = new List<DesigningCanvasElement>();
		}
	}
}
