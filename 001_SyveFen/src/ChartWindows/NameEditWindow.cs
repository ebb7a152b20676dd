/*
 * Collects a template name for the owning TemplatesWindow and, on confirm, hands it to that
 * window's rename, clone or add method according to the Action given at construction. The
 * constructor labels the confirm button for Add and Clone and pre-fills the text box. An empty
 * name shows an error box and keeps the dialog open. Otherwise the owner's method runs before the
 * window closes, and Enter and Escape mirror confirm and cancel.
 */
using System.Windows;
using System.Windows.Input;
using SyveFen.Properties;
using OBVENO.View;
using OBVENO.View.WPFMessageBox;

namespace ChartWindows
{
    public sealed partial class NameEditWindow : StyledWindow
    {
        private readonly TemplatesWindow owner;
        /// <summary>
        /// Fixed at construction; it picks both the button label and which owner method
        /// ConfirmButton_Click calls.
        /// </summary>
        private readonly Action action;

        public NameEditWindow(TemplatesWindow owner, string name, Action action)
        {
            this.InitializeComponent();
            this.action = action;
            // Rename sets no label here, so the button keeps its existing content.
            if (action == Action.Add)
            {
                this.confirmButton.Content = SyveFen.Properties.Resources.Add;
            }
            if (action == Action.Clone)
            {
                this.confirmButton.Content = SyveFen.Properties.Resources.Clone;
            }
            this.owner = owner;
            this.nameTextBox.Text = name;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs args)
        {
            // Only an exactly empty string is rejected; a name made of spaces reaches the owner.
            if (this.nameTextBox.Text == string.Empty)
            {
                WPFMessageBox.Show(this, ResourceStrings.LookupString(-1879460545), ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (this.action == Action.Rename)
            {
                this.owner.RenameTemplate(this.nameTextBox.Text);
            }
            else if (this.action == Action.Clone)
            {
                this.owner.CloneTemplate(this.nameTextBox.Text);
            }
            else
            {
                this.owner.AddTemplate(this.nameTextBox.Text);
            }
            base.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs args)
        {
            base.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Escape)
            {
                base.Close();
            }
            if (args.Key == Key.Return)
            {
                this.ConfirmButton_Click(sender, args);
            }
        }

        public enum Action
        {
            Rename,

            Add,

            Clone
        }
    }
}
