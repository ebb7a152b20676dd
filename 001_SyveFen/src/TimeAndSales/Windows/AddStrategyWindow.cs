namespace TimeAndSales.Windows
{
    using SyveFen;
    using OBVENO.Common;
    using CustomStrategies;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Markup;
    using Xceed.Wpf.Toolkit.PropertyGrid;

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public sealed class AddStrategyWindow : Window, IComponentConnector
    {
        private Action<IStrategy> strategyAdded;
        internal Button OkButton;
        internal Button CancelButton;
        internal ListBox StrategyList;
        internal PropertyGrid SettingsGrid;
        private bool contentLoaded;

        public AddStrategyWindow()
        {
            this.InitializeComponent();
            base.Icon = MainWindow.LoadIconFrame();
            foreach (StrategyTypeInfo info in AppSession.GetFeedClient().gmo)
            {
                this.StrategyList.Items.Add(info.CreateStrategy());
            }
            this.StrategyList.Items.Add(new StopProfit());
            this.StrategyList.Items.Add(new StopProfitBreakeven());
            this.StrategyList.Items.Add(new StopProfitTrailing());
        }

        public void AddStrategyHandler(Action<IStrategy> handler)
        {
            Action<IStrategy> action = this.strategyAdded;
            while (true)
            {
                Action<IStrategy> action2 = action;
                Action<IStrategy> action3 = (Action<IStrategy>) Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange<Action<IStrategy>>(ref this.strategyAdded, action3, action2);
                if (action == action2)
                {
                    break;
                }
            }
        }

        public void RemoveStrategyHandler(Action<IStrategy> handler)
        {
            Action<IStrategy> action = this.strategyAdded;
            while (true)
            {
                Action<IStrategy> action2 = action;
                Action<IStrategy> action3 = (Action<IStrategy>) Delegate.Remove(action2, handler);
                action = Interlocked.CompareExchange<Action<IStrategy>>(ref this.strategyAdded, action3, action2);
                if (action == action2)
                {
                    break;
                }
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                IStrategy selectedObject = (IStrategy) this.SettingsGrid.SelectedObject;
                this.strategyAdded.SafeInvoke<IStrategy>(selectedObject);
                base.Close();
            }
            catch
            {
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void OnStrategySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SettingsGrid.SelectedObject = this.StrategyList.SelectedItem;
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.aba(-1745254805), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            int num = connectionId;
            switch (num)
            {
                case 1:
                    this.OkButton = (Button) target;
                    this.OkButton.Click += new RoutedEventHandler(this.OnOkClick);
                    return;

                case 2:
                    this.CancelButton = (Button) target;
                    this.CancelButton.Click += new RoutedEventHandler(this.OnCancelClick);
                    return;

                case 3:
                    this.StrategyList = (ListBox) target;
                    this.StrategyList.SelectionChanged += new SelectionChangedEventHandler(this.OnStrategySelectionChanged);
                    return;

                case 4:
                    this.SettingsGrid = (PropertyGrid) target;
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
