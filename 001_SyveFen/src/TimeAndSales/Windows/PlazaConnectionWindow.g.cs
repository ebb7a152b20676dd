#pragma warning disable 1591

namespace TimeAndSales.Windows {
    
    
    /// <summary>
    /// PlazaConnectParam
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Generated code.")]
    public sealed class PlazaConnectionWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 36 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        private SyveFen.ConnectionWindows.PlazaConnectionParams connectionParams;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Button cancelButton;
        
        #line default
        #line hidden
        
        
        #line 41 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Button saveButton;
        
        #line default
        #line hidden
        
        
        #line 43 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Grid rootGrid;
        
        #line default
        #line hidden
        
        
        #line 44 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Image logoImage;
        
        #line default
        #line hidden
        
        
        #line 45 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Label titleLabel;
        
        #line default
        #line hidden
        
        
        #line 46 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Label subtitleLabel;
        
        #line default
        #line hidden
        
        
        #line 47 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Label appNameLabel;
        
        #line default
        #line hidden
        
        
        #line 48 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.TextBox appNameBox;
        
        #line default
        #line hidden
        
        
        #line 49 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Label serverLabel;
        
        #line default
        #line hidden
        
        
        #line 50 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Label passwordLabel;
        
        #line default
        #line hidden
        
        
        #line 51 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.TextBox passwordBox;
        
        #line default
        #line hidden
        
        
        #line 52 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.TextBox addressBox;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.ComboBox fortsDepthComboBox;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal ToggleSwitch.HorizontalToggleSwitch onlySystemToggle;
        
        #line default
        #line hidden
        
        
        #line 59 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal ToggleSwitch.HorizontalToggleSwitch useOrderLogToggle;
        
        #line default
        #line hidden
        
        
        #line 60 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal ToggleSwitch.HorizontalToggleSwitch integratedRouterToggle;
        
        #line default
        #line hidden
        
        
        #line 79 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Label routerLabel;
        
        #line default
        #line hidden
        
        
        #line 80 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Label loginLabel;
        
        #line default
        #line hidden
        
        
        #line 81 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.TextBox loginBox;
        
        #line default
        #line hidden
        
        
        #line 82 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.PasswordBox routerPasswordBox;
        
        #line default
        #line hidden
        
        
        #line 83 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Label routerPasswordLabel;
        
        #line default
        #line hidden
        
        
        #line 84 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Label serversLabel;
        
        #line default
        #line hidden
        
        
        #line 85 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.TextBox serversBox;
        
        #line default
        #line hidden
        
        
        #line 89 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
        internal System.Windows.Controls.Label fortsDepthLabel;
        
        #line default
        #line hidden
        
        private bool contentLoaded;

        private bool addMode = true;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1813:AvoidUnsealedAttributes", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1823:AvoidUnusedPrivateFields", Justification="Microsoft Specified")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1811:AvoidUncalledPrivateCode", Justification="Microsoft Specified")]
        public PlazaConnectionWindow(SyveFen.ConnectionWindows.PlazaConnectionParams parameters, bool isAddMode) {
            this.connectionParams = parameters;
            this.addMode = isAddMode;
            this.InitializeComponent();
            base.Icon = MainWindow.LoadIconFrame();
            if (isAddMode == false)
            {
                appNameBox.Text = parameters.AppName;
                onlySystemToggle.IsChecked = parameters.OnlySystem;
                if (parameters.Fortsdepth == 5)
                {
                    fortsDepthComboBox.SelectedIndex = 0;
                }
                if (parameters.Fortsdepth == 20)
                {
                    fortsDepthComboBox.SelectedIndex = 1;
                }
                if (parameters.Fortsdepth == 50)
                {
                    fortsDepthComboBox.SelectedIndex = 2;
                }
                useOrderLogToggle.IsChecked = parameters.UseOrderLog;
                integratedRouterToggle.IsChecked = parameters.IntegratedRouter;
                addressBox.Text = parameters.Address;
                passwordBox.Text = parameters.Password;
                loginBox.Text = parameters.Login;
                routerPasswordBox.Password = parameters.RouterPassword;
                serversBox.Text = parameters.Servers;
                return;
            }
            serversBox.Text = parameters.Servers;
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            Close();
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
            System.Uri resourceLocater = new System.Uri("/SyveFen;component/connectionwindows/plazaconnectparam.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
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

                    #line 40 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
                    this.cancelButton.Click += new System.Windows.RoutedEventHandler(OnCancelClick);

                    #line default
                    #line hidden
                    return;
                case 2:
                    this.saveButton = ((System.Windows.Controls.Button)(target));

                    #line 41 "..\..\ConnectionWindows\PlazaConnectParam.xaml"
                    this.saveButton.Click += new System.Windows.RoutedEventHandler((object o, System.Windows.RoutedEventArgs p) => {
                    var owner = (ConnectionsWindow)base.Owner;
                    if (addMode == true)
                    {
                        var newParams = new SyveFen.ConnectionWindows.PlazaConnectionParams();
                        newParams.Address = addressBox.Text;
                        newParams.AppName = appNameBox.Text;
                        newParams.IntegratedRouter = integratedRouterToggle.IsChecked;
                        newParams.Fortsdepth = System.Convert.ToInt32(fortsDepthComboBox.Text);
                        newParams.OnlySystem = onlySystemToggle.IsChecked;
                        newParams.UseOrderLog = useOrderLogToggle.IsChecked;
                        newParams.Password = passwordBox.Text;
                        newParams.Login = loginBox.Text;
                        newParams.RouterPassword = routerPasswordBox.Password;
                        newParams.Servers = serversBox.Text;
                        owner.OnConnectionChanged(newParams, true);
                    }
                    else
                    {
                        connectionParams.Address = addressBox.Text;
                        connectionParams.AppName = appNameBox.Text;
                        connectionParams.IntegratedRouter = integratedRouterToggle.IsChecked;
                        connectionParams.Fortsdepth = System.Convert.ToInt32(fortsDepthComboBox.Text);
                        connectionParams.OnlySystem = onlySystemToggle.IsChecked;
                        connectionParams.UseOrderLog = useOrderLogToggle.IsChecked;
                        connectionParams.Password = passwordBox.Text;
                        connectionParams.Login = loginBox.Text;
                        connectionParams.RouterPassword = routerPasswordBox.Password;
                        connectionParams.Servers = serversBox.Text;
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
                    this.titleLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 6:
                    this.subtitleLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 7:
                    this.appNameLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 8:
                    this.appNameBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 9:
                    this.serverLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 10:
                    this.passwordLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 11:
                    this.passwordBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 12:
                    this.addressBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 13:
                    this.fortsDepthComboBox = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 14:
                    this.onlySystemToggle = ((ToggleSwitch.HorizontalToggleSwitch)(target));
                    return;
                case 15:
                    this.useOrderLogToggle = ((ToggleSwitch.HorizontalToggleSwitch)(target));
                    return;
                case 16:
                    this.integratedRouterToggle = ((ToggleSwitch.HorizontalToggleSwitch)(target));
                    return;
                case 17:
                    this.routerLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 18:
                    this.loginLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 19:
                    this.loginBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 20:
                    this.routerPasswordBox = ((System.Windows.Controls.PasswordBox)(target));
                    return;
                case 21:
                    this.routerPasswordLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 22:
                    this.serversLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 23:
                    this.serversBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 24:
                    this.fortsDepthLabel = ((System.Windows.Controls.Label)(target));
                    return;
            }
            this.contentLoaded = true;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            System.Delegate result = System.Delegate.CreateDelegate(delegateType, this, handler);

            return result;
        }
    }
}

#pragma warning restore 1591
