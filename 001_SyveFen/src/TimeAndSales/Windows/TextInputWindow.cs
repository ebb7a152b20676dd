namespace TimeAndSales.Windows
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public sealed class TextInputWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        
        private TextInputReceiver receiver;
        
        internal System.Windows.Controls.TextBox valueBox;
        
        internal System.Windows.Controls.Button confirmButton;
        
        internal System.Windows.Controls.Button cancelButton;
        
        private bool _contentLoaded;
        
        public TextInputWindow(TextInputReceiver receiver, string text)
        {
            this.InitializeComponent();
            this.receiver = receiver;
            this.Icon = MainWindow.LoadIconFrame();
            this.valueBox.Text = text;
        }
        
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs args)
        {
            this.Close();
        }
        
        [DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringTable.aba(-1745252787), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch ((connectionId - 1))
            {
                case 0:
                    this.valueBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 1:
                    this.confirmButton = ((System.Windows.Controls.Button)(target));
                    this.confirmButton.Click += ((object sender, System.Windows.RoutedEventArgs args) => {
                                if ((this.valueBox.Text == string.Empty))
                                {
                                    Dialogs.dkz(StringTable.aba(-1745252692), StringTable.aba(-1745232857));
                                }
                                else
                                {
                                    this.receiver.gku(this.valueBox.Text);
                                    this.Close();
                                }
                    });
                    return;
                case 2:
                    this.cancelButton = ((System.Windows.Controls.Button)(target));
                    this.cancelButton.Click += this.CancelButton_Click;
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
