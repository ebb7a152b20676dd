/*
 * Draws its vertical line only while the public Visible flag is true; otherwise Draw returns
 * without calling the base drawing.
 */
using System.Drawing;
using SyveFen.Chartingg;
using SyveFen.Chartingg.ChartControl;

using OBVENO.Indicators;
using OBVENO.Types;

namespace SyveFen.DrawingObjects
{
	public class HistoryVerticalLine : VerticalLine
	{
		public bool Visible;

		public HistoryVerticalLine() : base(null) { }

		public override void Draw(Graphics g, ChartBox chartbox)
		{
			if (!Visible)
			{
				return;
			}
			base.Draw(g, chartbox);
		}
	}
}
