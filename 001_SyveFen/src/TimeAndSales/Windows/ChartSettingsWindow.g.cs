using ChartControl = SyveFen.Chartingg.ChartControl;
using ChartWindows;
#pragma warning disable 1591

namespace TimeAndSales.Windows {
    
    
    /// <summary>
    /// ChartScaleWindow
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Generated code.")]
    public sealed class ChartScaleWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 24 "..\..\ConnectionWindows\Scale.xaml"
        private SyveFen.Chartingg.ChartControl.ChartBox chartBox;
        
        #line default
        #line hidden
        
        
        #line 26 "..\..\ConnectionWindows\Scale.xaml"
        internal System.Windows.Controls.Button applyButton;
        
        #line default
        #line hidden
        
        
        #line 27 "..\..\ConnectionWindows\Scale.xaml"
        internal System.Windows.Controls.Button cancelButton;
        
        #line default
        #line hidden
        
        
        #line 58 "..\..\ConnectionWindows\Scale.xaml"
        internal System.Windows.Controls.Label scaleLabel;
        
        #line default
        #line hidden
        
        
        #line 59 "..\..\ConnectionWindows\Scale.xaml"
        internal Xceed.Wpf.Toolkit.IntegerUpDown scaleUpDown;
        
        #line default
        #line hidden
        
        
        #line 66 "..\..\ConnectionWindows\Scale.xaml"
        internal System.Windows.Controls.CheckBox lowerValueCheckBox;
        
        #line default
        #line hidden
        
        private bool contentLoaded;

        private int scale = 1;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1813:AvoidUnsealedAttributes", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1823:AvoidUnusedPrivateFields", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1811:AvoidUncalledPrivateCode", Justification="Microsoft Specified")]
        public ChartScaleWindow(SyveFen.Chartingg.ChartControl.ChartBox chart) {
            this.InitializeComponent();
            this.chartBox = chart;
            this.scale = chart.ChartScale;
            this.lowerValueCheckBox.IsChecked = new System.Nullable<bool>(chart.ScaleByLowerValue);
            this.scaleUpDown.Value = new System.Nullable<int>(scale);
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            Close();
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        private void OnApplyClick(object sender, System.Windows.RoutedEventArgs e) {
            var newScale = scaleUpDown.Value ?? 0;
            if (newScale < 1)
            {
                Close();
                return;
            }
            chartBox.ChartScale = newScale;
            chartBox.ScaleByLowerValue = System.Convert.ToBoolean(lowerValueCheckBox.IsChecked);
            chartBox.Reload(true, null);
            Close();
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        private void OnWindowLoaded(object sender, System.Windows.RoutedEventArgs e) {
            base.Icon = MainWindow.LoadIconFrame();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SyveFen;component/connectionwindows/scale.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\ConnectionWindows\Scale.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            int id = connectionId;
            switch (id)
            {
                case 1:
                    ((ChartScaleWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(OnWindowLoaded);
                    return;
                case 2:
                    this.applyButton = ((System.Windows.Controls.Button)(target));
                    
                    #line 26 "..\..\ConnectionWindows\Scale.xaml"
                    this.applyButton.Click += new System.Windows.RoutedEventHandler(OnApplyClick);
                    
                    #line default
                    #line hidden
                    return;
                case 3:
                    this.cancelButton = ((System.Windows.Controls.Button)(target));
                    
                    #line 27 "..\..\ConnectionWindows\Scale.xaml"
                    this.cancelButton.Click += new System.Windows.RoutedEventHandler(OnCancelClick);
                    
                    #line default
                    #line hidden
                    return;
                case 4:
                    this.scaleLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 5:
                    this.scaleUpDown = ((Xceed.Wpf.Toolkit.IntegerUpDown)(target));
                    return;
                case 6:
                    this.lowerValueCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
