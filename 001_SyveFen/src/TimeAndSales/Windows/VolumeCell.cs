using System.Windows;
using System.Windows.Controls;

/// <summary>A DOM button that shows a volume; clicking it takes the volume as the order quantity.</summary>
public class VolumeCell : Button
{
	public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(int), typeof(VolumeCell),
		new FrameworkPropertyMetadata(0, (d, e) => ((VolumeCell)d).Content = e.NewValue.ToString()));

	public int Volume
	{
		get { return (int)GetValue(VolumeProperty); }
		set { SetValue(VolumeProperty, value); }
	}
}
