/*
 * User control whose code-behind only loads its XAML.
 */
using System.Windows.Controls;

namespace ChartWindows
{
    public sealed partial class LabelPanel : UserControl
    {
        public LabelPanel()
        {
            InitializeComponent();
        }
    }
}
