using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using OBVENO.Common;
using OBVENO.Strategies;
using OBVENO.View;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace ChartWindows
{
	public sealed class StrategySelectionWindow : StyledWindow, IComponentConnector
	{
		private Action<IStrategy> strategyChosen;

		private Action<IStrategy> strategyConfirmed;

		private bool isChosen;

		public IStrategy SelectedStrategy;

		internal Button okButton;

		internal Button cancelButton;

		internal ListBox strategyListBox;

		internal Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid propertyGrid;

		private bool _contentLoaded;

		public StrategySelectionWindow()
		{
			InitializeComponent();
			foreach (StrategyTypeInfo item in AppSession.GetFeedClient().StrategyTypes)
			{
				strategyListBox.Items.Add(item.CreateStrategy());
			}
			strategyListBox.Items.Add(new StopProfit());
			strategyListBox.Items.Add(new StopProfitBreakeven());
			strategyListBox.Items.Add(new StopProfitTrailing());
		}

		public void AddStrategyChosenHandler(Action<IStrategy> e)
		{
			Action<IStrategy> action = strategyChosen;
			Action<IStrategy> action2;
			do
			{
				action2 = action;
				Action<IStrategy> value = (Action<IStrategy>)Delegate.Combine(action2, e);
				action = Interlocked.CompareExchange(ref strategyChosen, value, action2);
			}
			while (action != action2);
		}

		public void RemoveStrategyChosenHandler(Action<IStrategy> e)
		{
			Action<IStrategy> action = strategyChosen;
			Action<IStrategy> action2;
			do
			{
				action2 = action;
				Action<IStrategy> value = (Action<IStrategy>)Delegate.Remove(action2, e);
				action = Interlocked.CompareExchange(ref strategyChosen, value, action2);
			}
			while (action != action2);
		}

		public void AddStrategyConfirmedHandler(Action<IStrategy> e)
		{
			Action<IStrategy> action = strategyConfirmed;
			Action<IStrategy> action2;
			do
			{
				action2 = action;
				Action<IStrategy> value = (Action<IStrategy>)Delegate.Combine(action2, e);
				action = Interlocked.CompareExchange(ref strategyConfirmed, value, action2);
			}
			while (action != action2);
		}

		public void RemoveStrategyConfirmedHandler(Action<IStrategy> e)
		{
			Action<IStrategy> action = strategyConfirmed;
			Action<IStrategy> action2;
			do
			{
				action2 = action;
				Action<IStrategy> value = (Action<IStrategy>)Delegate.Remove(action2, e);
				action = Interlocked.CompareExchange(ref strategyConfirmed, value, action2);
			}
			while (action != action2);
		}

		private void OnOkClick(object sender, RoutedEventArgs args)
		{
			IStrategy o;
			try
			{
				o = (IStrategy)propertyGrid.SelectedObject;
				strategyChosen.SafeInvoke(o);
				isChosen = true;
				base.Close();
			}
			catch
			{
			}
		}

		private void OnCancelClick(object sender, RoutedEventArgs args)
		{
			base.Close();
		}

		private void OnWindowKeyDown(object sender, KeyEventArgs args)
		{
			if (args.Key == Key.Escape)
			{
				base.Close();
			}
			if (args.Key == Key.Return)
			{
				OnOkClick(sender, null);
			}
		}

		private void OnWindowClosing(object sender, CancelEventArgs args)
		{
			if (!isChosen)
			{
				strategyConfirmed.SafeInvoke(SelectedStrategy);
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(ResourceStrings.LookupString(-1879504547), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((StrategySelectionWindow)target).KeyDown += OnWindowKeyDown;
				((StrategySelectionWindow)target).Closing += OnWindowClosing;
				break;
			case 2:
				okButton = (Button)target;
				okButton.Click += OnOkClick;
				break;
			case 3:
				cancelButton = (Button)target;
				cancelButton.Click += OnCancelClick;
				break;
			case 4:
				strategyListBox = (ListBox)target;
				strategyListBox.SelectionChanged += delegate
				{
					propertyGrid.SelectedObject = strategyListBox.SelectedItem;
				};
				break;
			case 5:
				propertyGrid = (Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
