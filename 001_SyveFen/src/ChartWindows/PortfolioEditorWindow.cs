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
    
    
    public sealed partial class PortfolioEditorWindow : OBVENO.View.StyledWindow {
        
        public static readonly RoutedCommand AddGroupCommand = new RoutedCommand();
        
        private readonly Portfolio _portfolio;
        
        private readonly ObservableCollection<PortfolioGroup> _groups = new ObservableCollection<PortfolioGroup>();
        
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
        
        private sealed class PortfolioMatchFilter {
            public Portfolio TargetPortfolio;
            
            public bool IsAccountIdDifferent(PortfolioGroup group) {
                return group.AccountId != TargetPortfolio.AccountID;
            }
        }
    }
}
