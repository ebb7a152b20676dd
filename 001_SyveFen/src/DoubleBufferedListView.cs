/*
 * A list view that paints through an off-screen buffer to reduce flicker.
 */
using System.Windows.Forms;

public sealed class DoubleBufferedListView : ListView
{
    #region Constructors

    public DoubleBufferedListView()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
    }

    #endregion
}
