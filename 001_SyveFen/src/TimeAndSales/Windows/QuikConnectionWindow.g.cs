#pragma warning disable 1591

namespace TimeAndSales.Windows {
    
    
    /// <summary>
    /// QuikConnectParam
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Generated code.")]
    public sealed class QuikConnectionWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 28 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        private SyveFen.ConnectionWindows.QuikConnectionParams connectionParams;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.Button cancelButton;
        
        #line default
        #line hidden
        
        
        #line 33 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.Button saveButton;
        
        #line default
        #line hidden
        
        
        #line 35 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.Grid rootGrid;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.Image logoImage;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.Label headerLabel;
        
        #line default
        #line hidden
        
        
        #line 38 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.Label subheaderLabel;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.Label loginLabel;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.TextBox loginBox;
        
        #line default
        #line hidden
        
        
        #line 41 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.PasswordBox passwordBox;
        
        #line default
        #line hidden
        
        
        #line 42 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.TextBox pathBox;
        
        #line default
        #line hidden
        
        
        #line 43 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.Button browseButton;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.Label pathLabel;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.Label depoNameLabel;
        
        #line default
        #line hidden
        
        
        #line 55 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.TextBox ddeBox;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\ConnectionWindows\QuikConnectParam.xaml"
        internal System.Windows.Controls.TextBox depoNameBox;

        private bool contentLoaded;

        private bool addMode = true;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1813:AvoidUnsealedAttributes", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1823:AvoidUnusedPrivateFields", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1811:AvoidUncalledPrivateCode", Justification="Microsoft Specified")]
        public QuikConnectionWindow(SyveFen.ConnectionWindows.QuikConnectionParams parameters, bool isAddMode) {
            this.connectionParams = parameters;
            this.addMode = isAddMode;
            this.InitializeComponent();
            base.Icon = MainWindow.LoadIconFrame();
            if (isAddMode == false)
            {
                loginBox.Text = parameters.Login;
                passwordBox.Password = parameters.Password;
                pathBox.Text = parameters.Path;
                ddeBox.Text = parameters.DDE;
                depoNameBox.Text = parameters.DepoName;
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            Close();
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        private void OnBrowseClick(object sender, System.Windows.RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog dialog;
            System.Nullable<bool> result;
            string fileName;
            dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = ResourceStrings.Get(-1745229715);
            dialog.Filter = ResourceStrings.Get(-1745229726);
            result = dialog.ShowDialog();
            if (result == true && result.HasValue == true)
            {
                fileName = dialog.FileName;
                pathBox.Text = fileName;
            }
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
            System.Uri resourceLocater = new System.Uri("/SyveFen;component/connectionwindows/quikconnectparam.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\ConnectionWindows\QuikConnectParam.xaml"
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
                    
                    #line 32 "..\..\ConnectionWindows\QuikConnectParam.xaml"
                    this.cancelButton.Click += new System.Windows.RoutedEventHandler(OnCancelClick);
                    
                    #line default
                    #line hidden
                    return;
                case 2:
                    this.saveButton = ((System.Windows.Controls.Button)(target));
                    
                    #line 33 "..\..\ConnectionWindows\QuikConnectParam.xaml"
                    this.saveButton.Click += new System.Windows.RoutedEventHandler((object o, System.Windows.RoutedEventArgs p) => {
                    var owner = (ConnectionsWindow)base.Owner;
                    if (addMode == true)
                    {
                        var newParams = new SyveFen.ConnectionWindows.QuikConnectionParams();
                        newParams.Login = loginBox.Text;
                        newParams.Password = passwordBox.Password;
                        newParams.Path = pathBox.Text;
                        newParams.DDE = ddeBox.Text;
                        newParams.DepoName = depoNameBox.Text;
                        owner.OnConnectionChanged(newParams, true);
                    }
                    else
                    {
                        connectionParams.Login = loginBox.Text;
                        connectionParams.Password = passwordBox.Password;
                        connectionParams.Path = pathBox.Text;
                        connectionParams.DDE = ddeBox.Text;
                        connectionParams.DepoName = depoNameBox.Text;
                        owner.OnConnectionChanged(connectionParams, false);
                    }
                    this.Close();
                    });

                    #line default
                    #line hidden
                    return;
                case 3:
                    this.rootGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 4:
                    this.logoImage = ((System.Windows.Controls.Image)(target));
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
                    this.pathBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 11:
                    this.browseButton = ((System.Windows.Controls.Button)(target));
                    
                    #line 43 "..\..\ConnectionWindows\QuikConnectParam.xaml"
                    this.browseButton.Click += new System.Windows.RoutedEventHandler(OnBrowseClick);
                    
                    #line default
                    #line hidden
                    return;
                case 12:
                    this.pathLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 13:
                    this.depoNameLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 14:
                    this.ddeBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 15:
                    this.depoNameBox = ((System.Windows.Controls.TextBox)(target));
                    return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
