namespace ChartWindows {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Forms;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using OBVENO.DataFeedsCore;
    using Xceed.Wpf.Toolkit;
    
    
    public sealed class PortfolioEditorWindow : OBVENO.View.StyledWindow, System.Windows.Markup.IComponentConnector {
        
        public static readonly RoutedCommand AddGroupCommand = new RoutedCommand();
        
        private readonly Portfolio _portfolio;
        
        private readonly ObservableCollection<PortfolioGroup> _groups = new ObservableCollection<PortfolioGroup>();
        
        internal System.Windows.Controls.TextBox AccountIdTextBox;
        
        internal OBVENO.View.PortfolioComboBox PortfolioSelector;
        
        internal System.Windows.Controls.ListBox GroupsListBox;
        
        private bool _contentLoaded;
        
        public PortfolioEditorWindow(Portfolio portfolio) {
            if (portfolio == null) {
                throw new ArgumentNullException(ResourceStrings.LookupString(-1879503686));
            }
            _portfolio = portfolio;
            foreach (PortfolioGroup group in portfolio.Accounts) {
                _groups.Add(group);
            }
            InitializeComponent();
            GroupsListBox.ItemsSource = _groups;
            AccountIdTextBox.Text = _portfolio.AccountID;
            if (!string.IsNullOrWhiteSpace(AccountIdTextBox.Text)) {
                AccountIdTextBox.IsReadOnly = true;
            }
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, (sender, e) => {
                var target = (Portfolio)e.Parameter;
                var group = new PortfolioGroup();
                group.AccountId = target.AccountID;
                group.Ratio = 1;
                _groups.Add(group);
            }, NewCommandCanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteCommandExecuted, DeleteCommandCanExecute));
        }
        
        private void NewCommandCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var filter = new PortfolioMatchFilter();
            filter.TargetPortfolio = (Portfolio)e.Parameter;
            e.CanExecute = filter.TargetPortfolio != null
                && _groups.All(filter.IsAccountIdDifferent)
                && filter.TargetPortfolio.AccountID != _portfolio.AccountID;
        }
        
        private void DeleteCommandExecuted(object sender, ExecutedRoutedEventArgs e) {
            var group = (PortfolioGroup)e.Parameter;
            _groups.Remove(group);
        }
        
        private void DeleteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = e.Parameter != null;
        }
        
        private void OkCommandCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = !string.IsNullOrWhiteSpace(AccountIdTextBox.Text) && _groups.Count > 0;
        }
        
        private void OkCommandExecuted(object sender, ExecutedRoutedEventArgs e) {
            _portfolio.AccountID = AccountIdTextBox.Text;
            _portfolio.Accounts.Clear();
            foreach (PortfolioGroup group in _groups) {
                group.ParentAccountId = _portfolio.AccountID;
                _portfolio.Accounts.Add(group);
            }
            DialogResult = true;
            Close();
        }
        
        private void CancelClick(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SyveFen;component/flattenedstrategy/ordering/linkedporfoliosw" +
                    "indow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\FlattenedStrategy\Ordering\LinkedPorfolioSWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 157 "..\..\..\..\FlattenedStrategy\Ordering\LinkedPorfolioSWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.OkCommandCanExecute);
            
            #line default
            #line hidden
            
            #line 157 "..\..\..\..\FlattenedStrategy\Ordering\LinkedPorfolioSWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OkCommandExecuted);
            
            #line default
            #line hidden
            return;
            case 2:
            this.AccountIdTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 3:
            this.PortfolioSelector = ((OBVENO.View.PortfolioComboBox)(target));
            return;
            case 4:
            this.GroupsListBox = ((System.Windows.Controls.ListBox)(target));
            return;
            case 5:
            
            #line 247 "..\..\..\..\FlattenedStrategy\Ordering\LinkedPorfolioSWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.CancelClick);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
        
        private sealed class PortfolioMatchFilter {
            public Portfolio TargetPortfolio;
            
            public bool IsAccountIdDifferent(PortfolioGroup group) {
                return group.AccountId != TargetPortfolio.AccountID;
            }
        }
    }
}
