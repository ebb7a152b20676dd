// Blank placeholder for the hot-keys window's status labels panel, whose view the project doesn't hold.
namespace TimeAndSales.Windows
{
    using System.Windows.Controls;

    public sealed class StatusLabelsControl : UserControl
    {
    }
}
