/*
 * Lets the user move a layout item to another layout name chosen from a list box. The constructor
 * fills the list from MainWindow.Layouts and preselects the item's current name. OK renames the
 * item through ILayoutItem.RenameLayout only when the choice differs, then closes the window.
 */
using System.Windows;
using System.Windows.Input;
using OBVENO.View;

namespace ChartWindows
{
    public sealed partial class LayoutPickerWindow : StyledWindow
    {
        private readonly ILayoutItem layoutItem;

        public LayoutPickerWindow(ILayoutItem layoutItem)
        {
            this.layoutItem = layoutItem;
            InitializeComponent();
            try
            {
                foreach (var layout in MainWindow.Layouts)
                {
                    layoutListBox.Items.Add(layout);
                }
                // With no stored layouts the list would be empty and nothing could be selected, so
                // the item's own name is offered as the only entry.
                if (MainWindow.Layouts.Count == 0)
                {
                    layoutListBox.Items.Add(layoutItem.LayoutName);
                }
                layoutListBox.SelectedItem = layoutItem.LayoutName;
            }
            catch
            {
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Comparing first skips RenameLayout when the selection is unchanged; for
                // NewsWindow that call sets the name and re-runs its visibility check.
                if (layoutItem.LayoutName != layoutListBox.SelectedItem.ToString())
                {
                    layoutItem.RenameLayout(layoutListBox.SelectedItem.ToString());
                }
                Close();
            }
            catch
            {
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LayoutPickerWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            // Return closes the window just as Escape does and does not go through okButton_Click,
            // so no rename is applied.
            if (e.Key == Key.Return)
            {
                Close();
            }
        }
    }
}
