/*
 * Declares a delegate type on ChartBox that takes a minimum and a maximum DateTime plus a
 * forceRedraw flag.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
namespace SyveFen.Chartingg.ChartControl;

public partial class ChartBox : PictureBox, INotifyPropertyChanged
{
	public delegate void HistoryDiapasonChangedHandler(DateTime min, DateTime max, bool forceRedraw);
}
