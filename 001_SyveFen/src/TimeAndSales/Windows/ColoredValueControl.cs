namespace TimeAndSales.Windows
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Shapes;
    
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public sealed class ColoredValueControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        
        internal System.Windows.Shapes.Rectangle Indicator;
        
        internal System.Windows.Controls.TextBlock ValueText;
        
        private bool _contentLoaded;
        
        public ColoredValueControl()
        {
            this.InitializeComponent();
            this.UpdateView();
        }
        
        /// <summary>
        /// Value Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.Register(StringTable.aba(-1745231534), typeof(System.Nullable<decimal>), typeof(ColoredValueControl), new System.Windows.FrameworkPropertyMetadata(((object)(null)), System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnValueChanged)));
        
        /// <summary>
        /// Prefix Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty PrefixProperty = System.Windows.DependencyProperty.Register(StringTable.aba(-1745231514), typeof(string), typeof(ColoredValueControl), new System.Windows.FrameworkPropertyMetadata(((object)(null)), System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnValueChanged)));
        
        /// <summary>
        /// ZeroColor Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty ZeroColorProperty = System.Windows.DependencyProperty.Register(StringTable.aba(-1745231495), typeof(System.Windows.Media.Color), typeof(ColoredValueControl), new System.Windows.FrameworkPropertyMetadata(System.Windows.Media.Colors.Black, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnValueChanged)));
        
        /// <summary>
        /// PositiveColor Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty PositiveColorProperty = System.Windows.DependencyProperty.Register(StringTable.aba(-1745231607), typeof(System.Windows.Media.Color), typeof(ColoredValueControl), new System.Windows.FrameworkPropertyMetadata(System.Windows.Media.Colors.Green, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnValueChanged)));
        
        /// <summary>
        /// NegativeColor Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty NegativeColorProperty = System.Windows.DependencyProperty.Register(StringTable.aba(-1745231595), typeof(System.Windows.Media.Color), typeof(ColoredValueControl), new System.Windows.FrameworkPropertyMetadata(System.Windows.Media.Colors.Red, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnValueChanged)));
        
        /// <summary>
        /// ZeroBackground Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty ZeroBackgroundProperty = System.Windows.DependencyProperty.Register(StringTable.aba(-1745231583), typeof(System.Windows.Media.Color), typeof(ColoredValueControl), new System.Windows.FrameworkPropertyMetadata(System.Windows.Media.Colors.Transparent, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnValueChanged)));
        
        /// <summary>
        /// PositiveBackground Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty PositiveBackgroundProperty = System.Windows.DependencyProperty.Register(StringTable.aba(-1745230132), typeof(System.Windows.Media.Color), typeof(ColoredValueControl), new System.Windows.FrameworkPropertyMetadata(System.Windows.Media.Colors.Transparent, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnValueChanged)));
        
        /// <summary>
        /// NegativeBackground Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty NegativeBackgroundProperty = System.Windows.DependencyProperty.Register(StringTable.aba(-1745230125), typeof(System.Windows.Media.Color), typeof(ColoredValueControl), new System.Windows.FrameworkPropertyMetadata(System.Windows.Media.Colors.Transparent, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnValueChanged)));
        
        /// <summary>
        /// ShowPositiveSign Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShowPositiveSignProperty = System.Windows.DependencyProperty.Register(StringTable.aba(-1745230086), typeof(bool), typeof(ColoredValueControl), new System.Windows.FrameworkPropertyMetadata(false, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnValueChanged)));
        
        /// <summary>
        /// NullValue Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty NullValueProperty = System.Windows.DependencyProperty.Register(StringTable.aba(-1745230205), typeof(string), typeof(ColoredValueControl), new System.Windows.FrameworkPropertyMetadata(((object)(null)), System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnValueChanged)));
        
        /// <summary>
        /// Format Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty FormatProperty = System.Windows.DependencyProperty.Register(StringTable.aba(-1745230189), typeof(string), typeof(ColoredValueControl), new System.Windows.FrameworkPropertyMetadata(StringTable.aba(-1745238083), System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnValueChanged)));
        
        public System.Nullable<decimal> Value
        {
            get
            {
                return ((System.Nullable<decimal>)(this.GetValue(ColoredValueControl.ValueProperty)));
            }
            set
            {
                this.SetValue(ColoredValueControl.ValueProperty, value);
            }
        }
        
        public string Prefix
        {
            get
            {
                return ((string)(this.GetValue(ColoredValueControl.PrefixProperty)));
            }
            set
            {
                this.SetValue(ColoredValueControl.PrefixProperty, value);
            }
        }
        
        public System.Windows.Media.Color ZeroColor
        {
            get
            {
                return ((System.Windows.Media.Color)(this.GetValue(ColoredValueControl.ZeroColorProperty)));
            }
            set
            {
                this.SetValue(ColoredValueControl.ZeroColorProperty, value);
            }
        }
        
        public System.Windows.Media.Color PositiveColor
        {
            get
            {
                return ((System.Windows.Media.Color)(this.GetValue(ColoredValueControl.PositiveColorProperty)));
            }
            set
            {
                this.SetValue(ColoredValueControl.PositiveColorProperty, value);
            }
        }
        
        public System.Windows.Media.Color NegativeColor
        {
            get
            {
                return ((System.Windows.Media.Color)(this.GetValue(ColoredValueControl.NegativeColorProperty)));
            }
            set
            {
                this.SetValue(ColoredValueControl.NegativeColorProperty, value);
            }
        }
        
        public System.Windows.Media.Color ZeroBackground
        {
            get
            {
                return ((System.Windows.Media.Color)(this.GetValue(ColoredValueControl.ZeroBackgroundProperty)));
            }
            set
            {
                this.SetValue(ColoredValueControl.ZeroBackgroundProperty, value);
            }
        }
        
        public System.Windows.Media.Color PositiveBackground
        {
            get
            {
                return ((System.Windows.Media.Color)(this.GetValue(ColoredValueControl.PositiveBackgroundProperty)));
            }
            set
            {
                this.SetValue(ColoredValueControl.PositiveBackgroundProperty, value);
            }
        }
        
        public System.Windows.Media.Color NegativeBackground
        {
            get
            {
                return ((System.Windows.Media.Color)(this.GetValue(ColoredValueControl.NegativeBackgroundProperty)));
            }
            set
            {
                this.SetValue(ColoredValueControl.NegativeBackgroundProperty, value);
            }
        }
        
        public bool ShowPositiveSign
        {
            get
            {
                return ((bool)(this.GetValue(ColoredValueControl.ShowPositiveSignProperty)));
            }
            set
            {
                this.SetValue(ColoredValueControl.ShowPositiveSignProperty, value);
            }
        }
        
        public string NullValue
        {
            get
            {
                return ((string)(this.GetValue(ColoredValueControl.NullValueProperty)));
            }
            set
            {
                this.SetValue(ColoredValueControl.NullValueProperty, value);
            }
        }
        
        public string Format
        {
            get
            {
                return ((string)(this.GetValue(ColoredValueControl.FormatProperty)));
            }
            set
            {
                this.SetValue(ColoredValueControl.FormatProperty, value);
            }
        }
        
        private static void OnValueChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            System.Windows.DependencyObject control = d;
            ((ColoredValueControl)(control)).UpdateView();
        }
        
        private void UpdateView()
        {
            decimal value;
            // Null
            System.Nullable<decimal> current = this.Value;
            if (!current.HasValue)
            {
                this.Indicator.Fill = new System.Windows.Media.SolidColorBrush(this.ZeroBackground);
                this.ValueText.Foreground = new System.Windows.Media.SolidColorBrush(this.ZeroColor);
                this.ValueText.Text = this.NullValue;
                return;
            }
            // Not null
            value = this.Value.Value;
            if ((value == 0))
            {
                this.Indicator.Fill = new System.Windows.Media.SolidColorBrush(this.ZeroBackground);
                this.ValueText.Foreground = new System.Windows.Media.SolidColorBrush(this.ZeroColor);
                this.ValueText.Text = value.ToString(this.Format);
                return;
            }
            if ((value > 0))
            {
                // Positive
                this.Indicator.Fill = new System.Windows.Media.SolidColorBrush(this.PositiveBackground);
                this.ValueText.Foreground = new System.Windows.Media.SolidColorBrush(this.PositiveColor);
                this.ValueText.Text = (string.Concat((string.IsNullOrEmpty(this.Prefix) ? string.Empty : this.Prefix), (this.ShowPositiveSign ? StringTable.aba(-1745230170) : string.Empty), value.ToString(this.Format)));
                return;
            }
            this.Indicator.Fill = new System.Windows.Media.SolidColorBrush(this.NegativeBackground);
            this.ValueText.Foreground = new System.Windows.Media.SolidColorBrush(this.NegativeColor);
            this.ValueText.Text = (string.Concat((string.IsNullOrEmpty(this.Prefix) ? string.Empty : this.Prefix), value.ToString(this.Format)));
        }
        
        [DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringTable.aba(-1745230146), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch ((connectionId - 1))
            {
                case 0:
                    this.Indicator = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 1:
                    this.ValueText = ((System.Windows.Controls.TextBlock)(target));
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
