namespace TimeAndSales.Windows
{
    using System;
    using ChartWindows;
    using System.Diagnostics;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Media.Animation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.ComponentModel;
    using System.Windows.Markup;
    
    
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public sealed class CqgRequestWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        
        private OBVENO.Types.CQGRequestParam currentRequest;
        
        internal System.Windows.Controls.Button closeButton;
        
        internal System.Windows.Controls.Button submitButton;
        
        internal System.Windows.Controls.Grid formGrid;
        
        internal System.Windows.Controls.Image logoImage;
        
        internal System.Windows.Controls.Label firstNameLabel;
        
        internal System.Windows.Controls.Label lastNameLabel;
        
        internal System.Windows.Controls.TextBox firstNameBox;
        
        internal System.Windows.Controls.TextBox lastNameBox;
        
        internal System.Windows.Controls.Label emailLabel;
        
        internal System.Windows.Controls.TextBox emailBox;
        
        private bool _contentLoaded;
        
        public CqgRequestWindow()
        {
            this.InitializeComponent();
            this.Icon = MainWindow.LoadIconFrame();
            AppSession.GetSoundPlayer().SubscribeOrderResult(this.OnRequestResult);
        }
        
        private void OnRequestResult(OBVENO.Types.CQGRequestParam request, OBVENO.Types.CQGResult result)
        {
            if ((request != this.currentRequest))
            {
                return;
            }
            if ((result.Message != string.Empty))
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(result.Message, StringTable.aba(-1745232857), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }
        
        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs args)
        {
            this.Close();
        }
        
        private void SubmitButton_Click(object sender, System.Windows.RoutedEventArgs args)
        {
            if ((this.firstNameBox.Text == string.Empty))
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(SyveFen.Properties.Resources.kgu(), StringTable.aba(-1745232857), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }
            if ((this.lastNameBox.Text == string.Empty))
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(SyveFen.Properties.Resources.kgv(), StringTable.aba(-1745232857), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }
            if ((this.emailBox.Text == string.Empty))
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(SyveFen.Properties.Resources.kgt(), StringTable.aba(-1745232857), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }
            if (IsValidEmail(this.emailBox.Text))
            {
                // Valid email
                this.submitButton.IsEnabled = false;
                this.currentRequest = new OBVENO.Types.CQGRequestParam() {
                        Email = this.emailBox.Text, 
                        FirstName = this.firstNameBox.Text, 
                        LastName = this.lastNameBox.Text
                    };
                AppSession.GetSoundPlayer().SendRequest(this.currentRequest);
                return;
            }
            OBVENO.View.WPFMessageBox.WPFMessageBox.Show(SyveFen.Properties.Resources.jxj(), StringTable.aba(-1745232857), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }
        
        /// <summary>
        /// IsValidEmail
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(email, StringTable.aba(-1745234049), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return match.Success;
        }
        
        [DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.aba(-1745234700), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch ((connectionId - 1))
            {
                case 0:
                    this.closeButton = ((System.Windows.Controls.Button)(target));
                    this.closeButton.Click += this.CloseButton_Click;
                    return;
                case 1:
                    this.submitButton = ((System.Windows.Controls.Button)(target));
                    this.submitButton.Click += this.SubmitButton_Click;
                    return;
                case 2:
                    this.formGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 3:
                    this.logoImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 4:
                    this.firstNameLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 5:
                    this.lastNameLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 6:
                    this.firstNameBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 7:
                    this.lastNameBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 8:
                    this.emailLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 9:
                    this.emailBox = ((System.Windows.Controls.TextBox)(target));
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
