using System.Windows;
using System.Windows.Controls;

namespace ChartWindows
{
	/// <summary>A designer button that carries the order volume it trades.</summary>
	public class VolumeButton : Button
	{
		public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(int), typeof(VolumeButton), new PropertyMetadata(1));

		public int Volume
		{
			get => (int)GetValue(VolumeProperty);
			set => SetValue(VolumeProperty, value);
		}
	}
}
