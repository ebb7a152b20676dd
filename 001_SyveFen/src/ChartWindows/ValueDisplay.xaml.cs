/*
 * Shows a nullable decimal as text inside a framed rectangle and colours the text and fill by
 * case: null, zero, positive or negative. Every bindable setting, from the value to the colours,
 * prefix and number format, shares one change callback. Any change therefore reruns the same full
 * redraw, whichever property moved. The constructor draws once after the XAML parts exist, so the
 * control looks right from its defaults before any binding sets a value. Each redraw builds new
 * brushes from the stored colours instead of changing earlier ones.
 */
namespace ChartWindows
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Markup;

    public sealed partial class ValueDisplay : UserControl
    {
        /// <summary>
        /// Every property below is registered the same way: its name comes from the resource table,
        /// it binds two-way by default, and its changes go to OnDisplayPropertyChanged. A null
        /// Value is its own case and shows NullValue instead of a formatted number.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879452105), typeof(decimal?), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(null)), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));
        public static readonly DependencyProperty PrefixProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879452101), typeof(string), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(null)), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));
        /// <summary>
        /// Unlike the other colour settings, this one is a Brush and is handed straight to the
        /// rectangle's Stroke, so any brush type can be used for the border.
        /// </summary>
        public static readonly DependencyProperty BorderColorProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879452114), typeof(System.Windows.Media.Brush), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(System.Windows.Media.Brushes.Transparent)), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));
        /// <summary>
        /// The zero text and background colours also apply when Value is null.
        /// </summary>
        public static readonly DependencyProperty ZeroColorProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879452132), typeof(Color), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(System.Windows.Media.Colors.Black)), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));
        public static readonly DependencyProperty PositiveColorProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879452148), typeof(Color), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(System.Windows.Media.Colors.Green)), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));
        public static readonly DependencyProperty NegativeColorProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879451144), typeof(Color), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(System.Windows.Media.Colors.Red)), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));
        /// <summary>
        /// All three backgrounds default to transparent, so only the text colour shows the sign
        /// until a background is set.
        /// </summary>
        public static readonly DependencyProperty ZeroBackgroundProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879451180), typeof(Color), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(System.Windows.Media.Colors.Transparent)), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));
        public static readonly DependencyProperty PositiveBackgroundProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879451185), typeof(Color), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(System.Windows.Media.Colors.Transparent)), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));
        public static readonly DependencyProperty NegativeBackgroundProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879451226), typeof(Color), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(System.Windows.Media.Colors.Transparent)), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));
        /// <summary>
        /// This affects only values above zero. Negative values depend on the formatted number to
        /// carry their sign.
        /// </summary>
        public static readonly DependencyProperty ShowPositiveSignProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879451235), typeof(bool), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(false)), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));
        /// <summary>
        /// The default is null, so a null Value shows no text unless this is set.
        /// </summary>
        public static readonly DependencyProperty NullValueProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879451274), typeof(string), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(null)), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));
        /// <summary>
        /// The default format comes from the resource table. The format is passed to
        /// decimal.ToString, which uses the current culture, and an invalid format string makes the
        /// redraw throw FormatException.
        /// </summary>
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879451290), typeof(string), typeof(ValueDisplay), new FrameworkPropertyMetadata(((object)(ResourceStrings.LookupString(-1879444497))), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnDisplayPropertyChanged)));

        public ValueDisplay()
        {
            // InitializeComponent must come before UpdateDisplay, which uses IndicatorRectangle
            // and ValueText.
            this.InitializeComponent();
            this.UpdateDisplay();
        }

        public decimal? Value
        {
            get => (decimal?)this.GetValue(ValueProperty);
            set => this.SetValue(ValueProperty, value);
        }

        public string Prefix
        {
            get => (string)this.GetValue(PrefixProperty);
            set => this.SetValue(PrefixProperty, value);
        }

        public System.Windows.Media.Brush BorderColor
        {
            get => (System.Windows.Media.Brush)this.GetValue(BorderColorProperty);
            set => this.SetValue(BorderColorProperty, value);
        }

        public Color ZeroColor
        {
            get => (Color)this.GetValue(ZeroColorProperty);
            set => this.SetValue(ZeroColorProperty, value);
        }

        public Color PositiveColor
        {
            get => (Color)this.GetValue(PositiveColorProperty);
            set => this.SetValue(PositiveColorProperty, value);
        }

        public Color NegativeColor
        {
            get => (Color)this.GetValue(NegativeColorProperty);
            set => this.SetValue(NegativeColorProperty, value);
        }

        public Color ZeroBackground
        {
            get => (Color)this.GetValue(ZeroBackgroundProperty);
            set => this.SetValue(ZeroBackgroundProperty, value);
        }

        public Color PositiveBackground
        {
            get => (Color)this.GetValue(PositiveBackgroundProperty);
            set => this.SetValue(PositiveBackgroundProperty, value);
        }

        public Color NegativeBackground
        {
            get => (Color)this.GetValue(NegativeBackgroundProperty);
            set => this.SetValue(NegativeBackgroundProperty, value);
        }

        public bool ShowPositiveSign
        {
            get => (bool)this.GetValue(ShowPositiveSignProperty);
            set => this.SetValue(ShowPositiveSignProperty, value);
        }

        public string NullValue
        {
            get => (string)this.GetValue(NullValueProperty);
            set => this.SetValue(NullValueProperty, value);
        }

        public string Format
        {
            get => (string)this.GetValue(FormatProperty);
            set => this.SetValue(FormatProperty, value);
        }

        /// <summary>
        /// The class is sealed and is the owner of every registered property, so the cast holds.
        /// The callback ignores which property changed and what its old and new values were, and
        /// redraws everything.
        /// </summary>
        private static void OnDisplayPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            ((ValueDisplay)(d)).UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            // The border is applied first and is the same in every case.
            this.IndicatorRectangle.Stroke = this.BorderColor;
            // A null value takes the zero colours and shows NullValue as it is, with no prefix or
            // formatting.
            if (!this.Value.HasValue)
            {
                this.IndicatorRectangle.Fill = new SolidColorBrush(this.ZeroBackground);
                this.ValueText.Foreground = new SolidColorBrush(this.ZeroColor);
                this.ValueText.Text = this.NullValue;
            }
            else
            {
                decimal amount = this.Value.Value;
                // Decimal equality ignores scale, so 0.00m and 0m both take this branch. A zero
                // value is formatted on its own, without the prefix or the positive sign.
                if (amount == 0m)
                {
                    this.IndicatorRectangle.Fill = new SolidColorBrush(this.ZeroBackground);
                    this.ValueText.Foreground = new SolidColorBrush(this.ZeroColor);
                    this.ValueText.Text = amount.ToString(this.Format);
                }
                else
                {
                    // For example, with Value 12.5, Prefix "$", ShowPositiveSign true and Format
                    // "0.00", the text is "$", then the looked-up sign string, then "12.50".
                    if (amount > 0m)
                    {
                        this.IndicatorRectangle.Fill = new SolidColorBrush(this.PositiveBackground);
                        this.ValueText.Foreground = new SolidColorBrush(this.PositiveColor);
                        // A null prefix and an empty prefix both add nothing before the sign and
                        // the number.
                        this.ValueText.Text = (string.IsNullOrEmpty(this.Prefix) ? string.Empty : this.Prefix) + (this.ShowPositiveSign ? ResourceStrings.LookupString(-1879451287) : string.Empty) + amount.ToString(this.Format);
                    }
                    else
                    {
                        // For example, with Value -3, Prefix "$" and Format "0.00", the text is
                        // "$-3.00". No sign string is added here, whatever ShowPositiveSign is.
                        this.IndicatorRectangle.Fill = new SolidColorBrush(this.NegativeBackground);
                        this.ValueText.Foreground = new SolidColorBrush(this.NegativeColor);
                        this.ValueText.Text = (string.IsNullOrEmpty(this.Prefix) ? string.Empty : this.Prefix) + amount.ToString(this.Format);
                    }

                }

            }

        }
    }
}
