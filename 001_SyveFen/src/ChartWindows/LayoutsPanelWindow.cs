/*
 * Floating panel with one button per name in MainWindow.Layouts, with the current layout shown in
 * blue. A click passes the button's name to the MainWindow supplied through SetLayoutStore. The
 * isLoaded flag is set when the window loads. GetPanelSettings captures the window's position,
 * size and topmost state so they can be saved.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SyveFen;

namespace ChartWindows
{
  public sealed partial class LayoutsPanelWindow : OBVENO.View.StyledWindow
  {
	private MainWindow layoutStore;
	private bool isLoaded;

	public LayoutsPanelWindow()
	{
	  InitializeComponent();
	}

	public bool GetIsLoaded()
	{
	  return isLoaded;
	}

	public void SetIsLoaded(bool reset)
	{
	  isLoaded = reset;
	}

	public SyveFen.LayoutsPanelSettings GetPanelSettings()
	{
	  if (IsDisposed) {
		return new LayoutsPanelSettings();
	  }

	  return new LayoutsPanelSettings() {
		Visible = true,
		Left = Left,
		Top = Top,
		Width = Width,
		Height = Height,
		Topmost = Topmost
	  };
	}

	public void SetLayoutStore(MainWindow store)
	{
	  layoutStore = store;
	}

	public void BuildLayoutButtons()
	{
	  // Clearing first lets the method run again after the layouts change without duplicating
	  // buttons.
	  ButtonPanel.Children.Clear();

	  foreach (var layout in MainWindow.Layouts) {
		var btn = new System.Windows.Controls.Button();

		btn.Content = layout;
		btn.Width = 100;
		btn.Height = 25;

		if (layout == MainWindow.CurrentLayout) {
		  btn.Background = new SolidColorBrush(Color.FromRgb(0, 122, 204));
		}

		btn.Click += LayoutButton_Click;
		ButtonPanel.Children.Add(btn);
	  }
	}

	private void LayoutButton_Click(object sender, System.Windows.RoutedEventArgs e)
	{
	  try {
		string layoutName = (string)((System.Windows.Controls.Button)sender).Content;
		// The name is checked against the current list, because a button may have been built
		// before that list changed.
		if (!MainWindow.Layouts.Contains(layoutName)) return;
		layoutStore.SwitchLayout(layoutName);
	  } catch {
	  }
	}

	private void RootWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
	{
	  SetIsLoaded(true);
	}
  }
}
