// No ChartWindow.xaml exists: this creates the elements Connect (ChartWindow.2.g.cs) names, in its id order.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ChartWindows
{
	public sealed partial class ChartWindow
	{
		// One letter per connection id (1-based); W is the window itself.
		private const string ElementCodes = "WGMMMMMMMMMMMVMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMCRRRRRKKKKMMPMPMPMPMMMMIKBMMMMMMHSNMMMMMMMMMMMMMMMMMMMMMMMMMGDMMBBBBBBBBBBBLLYYYGQLLCILLCOTOLCJOXOCGAEFZBBEFEFB";
		private static readonly Dictionary<char, Type> ElementTypes = new Dictionary<char, Type> { {'G', typeof(Grid)}, {'M', typeof(MenuItem)}, {'V', typeof(Viewbox)}, {'C', typeof(ComboBox)}, {'R', typeof(RadioButton)}, {'K', typeof(CheckBox)}, {'P', typeof(System.Windows.Shapes.Path)}, {'I', typeof(Xceed.Wpf.Toolkit.IntegerUpDown)}, {'B', typeof(Button)}, {'H', typeof(System.Windows.Forms.Integration.WindowsFormsHost)}, {'S', typeof(System.Windows.Controls.Primitives.ScrollBar)}, {'N', typeof(Menu)}, {'D', typeof(DesignerCanvas)}, {'L', typeof(System.Windows.Controls.Label)}, {'Y', typeof(ValueDisplay)}, {'Q', typeof(System.Windows.Shapes.Rectangle)}, {'O', typeof(Border)}, {'T', typeof(TextBlock)}, {'J', typeof(System.Windows.Controls.Image)}, {'X', typeof(OBVENO.View.ToggleSwitch)}, {'A', typeof(TabControl)}, {'E', typeof(TabItem)}, {'F', typeof(Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid)}, {'Z', typeof(WrapPanel)} };
		private bool componentLoaded;

		public void InitializeComponent()
		{
			if (componentLoaded) return;
			componentLoaded = true;
			for (int i = 0; i < ElementCodes.Length; i++)
				((IComponentConnector)this).Connect(i + 1, ElementCodes[i] == 'W' ? this : Activator.CreateInstance(ElementTypes[ElementCodes[i]]));
			Content = rootGrid;
		}
	}
}
