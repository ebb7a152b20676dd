/*
 * A caption bar control that shows a text with a clear button, backed by three dependency
 * properties for the text and its brushes. The content element binds to the control itself, so
 * XAML inside it can use those properties. A change to Caption, from a binding or from the clear
 * button, goes through the static property callback, which raises PropertyChanged and then updates
 * the text block and the visibility of the button.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ChartWindows
{
    public sealed partial class DecorationCaption : UserControl, INotifyPropertyChanged
    {
        public DecorationCaption()
        {
            this.InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;
            // Caption still holds its registered default here, so the button starts hidden unless
            // that default is non-empty.
            if (Caption == string.Empty)
            {
                ClearButton.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Two-way binding is the default, so the clear button writes the empty caption back to a
        /// bound source.
        /// </summary>
        public static DependencyProperty CaptionProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879506666), typeof(string),
            typeof(DecorationCaption),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnCaptionChanged));

        public static DependencyProperty TextColorProperty =
            DependencyProperty.Register(ResourceStrings.LookupString(-1879489403), typeof(Brush),
                typeof(DecorationCaption));

        public static DependencyProperty BackgroundColorProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879506664), typeof(Brush),
            typeof(DecorationCaption));

        public string Caption
        {
            get => (string)this.GetValue(CaptionProperty);
            set { SetValue(CaptionProperty, value); }
        }

        public Brush TextColor
        {
            get => (Brush) GetValue(TextColorProperty);
            set { SetValue(TextColorProperty, value); }
        }

        public Brush BackgroundColor
        {
            get => (Brush) GetValue(BackgroundColorProperty);
            set { SetValue(BackgroundColorProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Static callback required by the dependency property; it forwards the change to the
        /// instance.
        /// </summary>
        private static void OnCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            DecorationCaption caption = d as DecorationCaption;
            caption.OnPropertyChanged(ResourceStrings.LookupString(-1879506666));
            caption.OnCaptionChanged(args);
        }

        private void OnCaptionChanged(DependencyPropertyChangedEventArgs e)
        {
            // The button is shown only while there is text to clear.
            if (Caption != string.Empty)
            {
                ClearButton.Visibility = Visibility.Visible;
            }
            else
            {
                ClearButton.Visibility = Visibility.Hidden;
            }

            CaptionText.Text = Caption;
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting the property runs OnCaptionChanged, which already hides the button and
            // empties the text block.
            Caption = string.Empty;
            ClearButton.Visibility = Visibility.Hidden;
        }

        [MethodId]
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChangedEventHandler = PropertyChanged;
            propertyChangedEventHandler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
