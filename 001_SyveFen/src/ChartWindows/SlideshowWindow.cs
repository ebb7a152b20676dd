/*
 * Window that cycles through image files, animating between two Image elements with storyboards
 * taken from the window's resources. OnLoaded shows one image at once and then enables the timer,
 * and each timer tick shows the next one.
 */
namespace ChartWindows {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using OBVENO.View;
    
    
    public sealed partial class SlideshowWindow : OBVENO.View.StyledWindow {
        private int interval;
        /// <summary>
        /// Two elements used alternately: one is hidden while the other is shown with the new
        /// picture.
        /// </summary>
        private System.Windows.Controls.Image[] images;
        private System.Windows.Threading.DispatcherTimer timer;
        private string effectName;
        /// <summary>
        /// Storyboard resource keys are built from an effect name in this table, indexed by
        /// effectIndex.
        /// </summary>
        private static string[] effectNames = new string[] {
                ResourceStrings.LookupString(-1879506434)};
        private int effectIndex;
        private System.Collections.Generic.List<string> imageFiles;
        private int fileIndex = 0;
        private int imageIndex = 0;
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            ShowNextImage();
            // Start the animation timer
            timer.IsEnabled = true;
        }
        private void OnTimerTick(object sender, System.EventArgs e) {
            ShowNextImage();
        }
        private void ShowNextImage() {
            // Any failure, such as a missing file or storyboard, is caught and ignored, leaving
            // the current image on screen until the next tick.
            try {
                if ((imageFiles.Count == 0)) {
                    return;
                }
                int previousIndex;
                Image currentImage;
                Image nextImage;
                BitmapImage bitmap;
                Storyboard hideStoryboard;
                Storyboard showStoryboard;
                previousIndex = imageIndex;
                // imageIndex alternates between 0 and 1. fileIndex advances before loading, so
                // with three files the first image shown is file 1, then 2, then 0, and a single
                // file repeats.
                imageIndex = ((imageIndex + 1) 
                            % 2);
                fileIndex = ((fileIndex + 1) 
                            % imageFiles.Count);
                currentImage = images[previousIndex];
                nextImage = images[imageIndex];
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri((ResourceStrings.LookupString(-1879506461) + imageFiles[fileIndex]));
                bitmap.EndInit();
                nextImage.Source = BitmapFrame.Create(bitmap.UriSource);
                effectName = effectNames[effectIndex].ToString();
                // The hide storyboard is cloned from the resource before it begins, while the show
                // storyboard runs from the resource instance; a missing key makes the as-cast null
                // and the call throw.
                hideStoryboard = (base.Resources[string.Format(ResourceStrings.LookupString(-1879506516), effectName.ToString())] as Storyboard).Clone();
                hideStoryboard.Begin(currentImage);
                showStoryboard = (base.Resources[string.Format(ResourceStrings.LookupString(-1879506529), effectName.ToString())] as Storyboard);
                showStoryboard.Begin(nextImage);
            }
            catch (System.Exception ) {
            }
        }
        private void OnLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            System.Diagnostics.Process.Start(ResourceStrings.LookupString(-1879462606));
        }

        private void OnCloseClick(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
