/*
 * Ties the window's visibility to named layouts. The layout name is stored in the view model's
 * AlertTitle, and the window stays shown and in the taskbar only while that name equals
 * MainWindow.CurrentLayout. Through ILayoutItem, RenameLayout re-tags this window, ApplyLayout
 * clones it into a new window for the given layout, and Save only re-checks visibility.
 */
namespace ChartWindows
{
    using OBVENO.View;

    public sealed partial class TapeWindow : StyledWindow
    {
        public string LayoutName
        {
            get => 
                this._viewmodel.AlertTitle;
            set => 
                this._viewmodel.AlertTitle = value;
        }

        public void UpdateVisibility()
        {
            if (this.LayoutName != MainWindow.CurrentLayout)
            {
                base.ShowInTaskbar = false;
                base.Hide();
                return;
            }
            base.ShowInTaskbar = true;
            base.Show();
        }

        public void ApplyLayout(string layoutName)
        {
            this.LayoutName = layoutName;
            this.UpdateVisibility();
        }

        public void SaveAsLayout(string layoutName)
        {
            StyledWindowSettings settings = base.Save();
            TapeWindow window = new TapeWindow();
            // The clone is added to OpenWindows before loading and is shown before ApplyLayout,
            // which hides it again unless its new name is the current layout.
            MainWindow.OpenWindows.Add(window);
            window.Load(settings);
            window.Show();
            window.ApplyLayout(layoutName);
            this.UpdateVisibility();
        }

        void ILayoutItem.RenameLayout(string layoutName)
        {
            this.ApplyLayout(layoutName);
        }

        void ILayoutItem.ApplyLayout(string layoutName)
        {
            this.SaveAsLayout(layoutName);
        }

        void ILayoutItem.Save()
        {
            this.UpdateVisibility();
        }
    }
}
