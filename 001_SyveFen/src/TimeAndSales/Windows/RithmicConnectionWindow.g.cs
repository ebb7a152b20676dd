#pragma warning disable 1591

namespace TimeAndSales.Windows {
    
    
    /// <summary>
    /// RithmicParams
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Generated code.")]
    public sealed class RithmicConnectionWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 29 "..\..\ConnectionWindows\RithmicParams.xaml"
        private SyveFen.ConnectionWindows.RithmicConnectionParams connectionParams;
        
        #line default
        #line hidden
        
        
        #line 33 "..\..\ConnectionWindows\RithmicParams.xaml"
        internal System.Windows.Controls.Button cancelButton;
        
        #line default
        #line hidden
        
        
        #line 34 "..\..\ConnectionWindows\RithmicParams.xaml"
        internal System.Windows.Controls.Button saveButton;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\ConnectionWindows\RithmicParams.xaml"
        internal System.Windows.Controls.Grid rootGrid;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\ConnectionWindows\RithmicParams.xaml"
        internal System.Windows.Controls.Image logoImage;
        
        #line default
        #line hidden
        
        
        #line 38 "..\..\ConnectionWindows\RithmicParams.xaml"
        internal System.Windows.Controls.Label headerLabel;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\ConnectionWindows\RithmicParams.xaml"
        internal System.Windows.Controls.Label subheaderLabel;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\ConnectionWindows\RithmicParams.xaml"
        internal System.Windows.Controls.Label loginLabel;
        
        #line default
        #line hidden
        
        
        #line 41 "..\..\ConnectionWindows\RithmicParams.xaml"
        internal System.Windows.Controls.TextBox loginBox;
        
        #line default
        #line hidden
        
        
        #line 42 "..\..\ConnectionWindows\RithmicParams.xaml"
        internal System.Windows.Controls.PasswordBox passwordBox;
        
        #line default
        #line hidden
        
        
        #line 43 "..\..\ConnectionWindows\RithmicParams.xaml"
        internal System.Windows.Controls.ComboBox serverComboBox;

        private bool contentLoaded;

        private bool addMode = true;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1813:AvoidUnsealedAttributes", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1823:AvoidUnusedPrivateFields", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1811:AvoidUncalledPrivateCode", Justification="Microsoft Specified")]
        public RithmicConnectionWindow(SyveFen.ConnectionWindows.RithmicConnectionParams parameters, bool isAddMode) {
            this.addMode = isAddMode;
            this.connectionParams = parameters;
            this.InitializeComponent();
            base.Icon = MainWindow.LoadIconFrame();
            if (isAddMode == false)
            {
                loginBox.Text = parameters.Login;
                passwordBox.Password = parameters.Password;
                serverComboBox.SelectedIndex = parameters.Server;
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            Close();
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        private void OnSaveClick(object sender, System.Windows.RoutedEventArgs e) {
            var owner = (ConnectionsWindow)base.Owner;
            if (addMode == true)
            {
                var newParams = new SyveFen.ConnectionWindows.RithmicConnectionParams();
                newParams.Login = loginBox.Text;
                newParams.Password = passwordBox.Password;
                newParams.Server = serverComboBox.SelectedIndex;
                owner.OnConnectionChanged(newParams, true);
            }
            else
            {
                connectionParams.Login = loginBox.Text;
                connectionParams.Password = passwordBox.Password;
                connectionParams.Server = serverComboBox.SelectedIndex;
                owner.OnConnectionChanged(connectionParams, false);
            }
            this.Close();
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
            System.Uri resourceLocater = new System.Uri("/SyveFen;component/connectionwindows/rithmicparams.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\ConnectionWindows\RithmicParams.xaml"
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
                    this.cancelButton = ((System.Windows.Controls.Button)(target));
                    
                    #line 33 "..\..\ConnectionWindows\RithmicParams.xaml"
                    this.cancelButton.Click += new System.Windows.RoutedEventHandler(OnCancelClick);
                    
                    #line default
                    #line hidden
                    return;
                case 2:
                    this.saveButton = ((System.Windows.Controls.Button)(target));
                    
                    #line 34 "..\..\ConnectionWindows\RithmicParams.xaml"
                    this.saveButton.Click += new System.Windows.RoutedEventHandler(OnSaveClick);
                    
                    #line default
                    #line hidden
                    return;
                case 3:
                    this.rootGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 4:
                    this.logoImage = ((System.Windows.Controls.Image)(target));
                    
                    #line 37 "..\..\ConnectionWindows\RithmicParams.xaml"
                    this.logoImage.MouseUp += new System.Windows.Input.MouseButtonEventHandler((object o, System.Windows.Input.MouseButtonEventArgs p) => {
                    System.Diagnostics.Process.Start(AppState.AppFolders.LogoLink);
                    });

                    #line default
                    #line hidden
                    return;
                case 5:
                    this.headerLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 6:
                    this.subheaderLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 7:
                    this.loginLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 8:
                    this.loginBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 9:
                    this.passwordBox = ((System.Windows.Controls.PasswordBox)(target));
                    return;
                case 10:
                    this.serverComboBox = ((System.Windows.Controls.ComboBox)(target));
                    return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
