/*
 * Dialog that shows a summary text and lets the user toggle to a longer details text, with an
 * optional button that opens a link target.
 */
namespace ChartWindows {
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using OBVENO.View;
    
    
    public sealed partial class DetailsWindow : OBVENO.View.StyledWindow {
        
        /// <summary>
        /// Starts false, so the window opens on the summary and the first toggle click shows the
        /// details.
        /// </summary>
        private bool showingDetails;
        
        private string detailsText = string.Empty;

        private string summaryText = string.Empty;

        private string linkTarget = string.Empty;
        
        public DetailsWindow(string details, string summary, string title, string link, string linkCaption) {
            this.InitializeComponent();
            this.Title = title;
            this.linkTarget = link;
            this.detailsText = details;
            this.summaryText = summary;
            this.DetailText.Text = this.summaryText;
            this.LinkButton.Content = linkCaption;
            // Only an exact empty string hides the button; Hidden keeps its layout space.
            if ((link == string.Empty)) {
                this.LinkButton.Visibility = Visibility.Hidden;
            }
        }
        
        private void OnToggleClick(object sender, System.Windows.RoutedEventArgs e) {
            // Flips the state, then swaps both the button caption and the displayed text to match.
            this.showingDetails = (this.showingDetails == false);
            if ((this.showingDetails == true)) {
                this.ToggleButton.Content = ResourceStrings.LookupString(-1879462764);
                this.DetailText.Text = this.detailsText;
            }
            else {
                this.ToggleButton.Content = ResourceStrings.LookupString(-1879462757);
                this.DetailText.Text = this.summaryText;
            }
        }
        
        private void OnLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            // Hands the target to Process.Start, which throws if it cannot be started.
            System.Diagnostics.Process proc = System.Diagnostics.Process.Start(this.linkTarget);
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
        }
    }
}
