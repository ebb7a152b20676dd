/*
 * Column header whose text, width and alignment are set in one constructor call, plus a public
 * Pinned flag.
 */
using System.Windows.Forms;

public sealed class AlignedColumnHeader : ColumnHeader
{
	public AlignedColumnHeader(string text, int width, HorizontalAlignment alignment, bool pinned)
	{
		Text = text;
		Width = width;
		TextAlign = alignment;
		Pinned = pinned;
	}

	public bool Pinned;
}
