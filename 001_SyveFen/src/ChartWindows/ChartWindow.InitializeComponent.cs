// No ChartWindow.xaml exists: this creates the elements Connect (ChartWindow.Connect.cs) names, in its id order.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ChartWindows
{
	public sealed partial class ChartWindow
	{
		// One letter per connection id (1-based); W is the window itself.
		private const string ElementCodes = "WGMMMMMMMMMMMVMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMCRRRRRKKKKMMPMPMPMPMMMMIKBMMMMMMHSNMMMMMMMMMMMMMMMMMMMMMMMMMGDMMBBBBBBBBBBBLLYYYGQLLCILLCOTOLCJOXOCGAEFZBBEFEFB";
		private static readonly Dictionary<char, Type> ElementTypes = new Dictionary<char, Type> { {'G', typeof(Grid)}, {'M', typeof(MenuItem)}, {'V', typeof(Viewbox)}, {'C', typeof(ComboBox)}, {'R', typeof(RadioButton)}, {'K', typeof(CheckBox)}, {'P', typeof(System.Windows.Shapes.Path)}, {'I', typeof(Xceed.Wpf.Toolkit.IntegerUpDown)}, {'B', typeof(Button)}, {'H', typeof(System.Windows.Forms.Integration.WindowsFormsHost)}, {'S', typeof(System.Windows.Controls.Primitives.ScrollBar)}, {'N', typeof(Menu)}, {'D', typeof(DesignerCanvas)}, {'L', typeof(System.Windows.Controls.Label)}, {'Y', typeof(ValueDisplay)}, {'Q', typeof(System.Windows.Shapes.Rectangle)}, {'O', typeof(Border)}, {'T', typeof(TextBlock)}, {'J', typeof(System.Windows.Controls.Image)}, {'X', typeof(OBVENO.View.ToggleSwitch)}, {'A', typeof(TabControl)}, {'E', typeof(TabItem)}, {'F', typeof(Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid)}, {'Z', typeof(WrapPanel)} };
		// Menu placement {first id, last id, parent id}: parent 0 is the unnamed top menu, -1 canvasHost's context menu.
		// Handler-less MenuItems (4, 13, 48, 78) are the top menu's headings; each item goes under the nearest one before it.
		private static readonly int[,] MenuPlaces = { {3,4,0}, {5,12,4}, {13,13,0}, {15,47,13}, {48,48,0}, {49,60,48}, {160,160,48}, {62,62,160}, {64,64,160}, {66,66,160}, {68,77,48}, {78,78,0}, {79,80,78}, {84,108,83}, {111,112,-1} };
		// Id 160 is the unnamed painting-mode item: ModeIconPath (61) is its icon, 62/64/66 its items.
		// Header/Content per id; '@' takes the text from Properties.Resources (resx key).
		private const string Texts = "3=Data|4=@Period|5=1 min|6=5 min|7=10 min|8=15 min|9=30 min|10=60 min|11=@Daily|12=@Custom|13=Chart|15=@Bars|16=@Candles|17=@Transparentcandles|18=@LineChart|19=@Clusters|20=@Histogram|21=@TrendLine|22=@VerticalLine|23=@HorizontalLine|24=@FibonacciRetracements|25=@Ruler|26=@Triangle|27=@Rectangle|28=Custom histogram|29=Ellipse|30=@TextTxt|31=@TextLabel|32=@RightPriceLabel|33=@LeftPriceLabel|34=@DotTxt|35=@DiamondTxt|36=@SquareTxt|37=@UpArrow|38=@DownArrow|39=Delete selected|40=@DeleteAll|41=Select all|42=@CopyAll|43=@CopySelected|44=@Paste|45=Undo paste|46=Drawing objects|47=@Settings|48=View|55=@ShowDelta|56=Show imbalance|57=Show clusters|58=@ShowHistogram|59=@Start|60=@End|62=Outline|64=@Solid|66=@Line|68=@Templates|69=Chart trader|70=@Parameters|71=Strategies|73=Scale by lower value|74=Apply|75=Tick cluster|76=@Tape|77=Spread tape|78=Link|79=Off|80=Linked|112=Design mode|113=Buy market|114=Sell market|115=Buy ask|116=Sell ask|117=Buy bid|118=Sell bid|119=Cancel bids|120=Cancel asks|121=Cancel all|122=Reverse|123=Flatten|150=@Settings|153=Reset|154=Close|155=@Clusters|157=@Trading|159=Close|160=@Mode";
		// Direct children of canvasHost (the chart trader surface, in ContentGrid); 130 sits in colorGrid, each Border holds the id after it.
		private static readonly int[] CanvasIds = { 113, 114, 115, 116, 117, 118, 119, 120, 121, 122, 123, 124, 125, 126, 127, 128, 129, 131, 132, 133, 134, 135, 136, 137, 138, 140, 142, 143, 144, 146 };
		private bool componentLoaded;

		public void InitializeComponent()
		{
			if (componentLoaded) return;
			componentLoaded = true;
			object[] elements = new object[ElementCodes.Length + 2];
			for (int i = 0; i < ElementCodes.Length; i++)
				((IComponentConnector)this).Connect(i + 1, elements[i + 1] = ElementCodes[i] == 'W' ? this : Activator.CreateInstance(ElementTypes[ElementCodes[i]]));
			elements[160] = new MenuItem { Icon = ModeIconPath };
			windowMenu.Icon = previewBox;
			for (int id = 62; id <= 66; id += 2) ((MenuItem)elements[id]).Icon = elements[id + 1];
			footerMenu.IsCheckable = true;
			foregroundColorPicker.MouseLeftButtonUp += OnPnlModeClick; // the profit display steps its PnL mode on click
			foreach (string t in Texts.Split('|'))
			{
				string[] p = t.Split('=');
				object text = p[1][0] == '@' ? SyveFen.Properties.Resources.ResourceManager.GetString(p[1].Substring(1), SyveFen.Properties.Resources.Culture) : p[1];
				object e = elements[int.Parse(p[0])];
				if (e is HeaderedItemsControl h) h.Header = text; else if (e is HeaderedContentControl hc) hc.Header = text; else ((ContentControl)e).Content = text;
			}
			// templateComboBox's handler maps indexes 0..6 to these AllPriceInterval ranges; StrategyBox keeps 2 fixed items (none, choose...).
			foreach (string k in new[] { "LastWeek", "LastDay", "CurrentMonth", "LastMonth", "CurrentDay", "Custom", "CurrentWeek" })
				templateComboBox.Items.Add(SyveFen.Properties.Resources.ResourceManager.GetString(k, SyveFen.Properties.Resources.Culture));
			StrategyBox.Items.Add(SyveFen.Properties.Resources.ResourceManager.GetString("None", SyveFen.Properties.Resources.Culture));
			StrategyBox.Items.Add("...");
			// TIF items as OnTifSelectionChanged reads them (index saved as ChartWindowSetting.TIF): the day label, GTC.
			fontComboBox.Items.Add(new ComboBoxItem { Content = ResourceStrings.LookupString(-1879442406) });
			fontComboBox.Items.Add(new ComboBoxItem { Content = "GTC" });
			// Portfolios show (and accountBox.Text saves as SelectedAccount) their AccountID, which LoadPortfolios matches.
			accountBox.DisplayMemberPath = "AccountID";
			Menu topMenu = new Menu();
			canvasHost.ContextMenu = new ContextMenu();
			for (int r = 0; r < MenuPlaces.GetLength(0); r++)
				for (int id = MenuPlaces[r, 0]; id <= MenuPlaces[r, 1]; id++)
					(MenuPlaces[r, 2] == 0 ? topMenu : MenuPlaces[r, 2] < 0 ? canvasHost.ContextMenu : (ItemsControl)elements[MenuPlaces[r, 2]]).Items.Add(elements[id]);
			// Rows: menus, chart, scroll bar; columns: chart, chart trader (ContentGrid), PropertyPanel.
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition());
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.ColumnDefinitions.Add(new ColumnDefinition());
			rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			void Put(Panel panel, UIElement e, int row, int col, int rows, int cols) { Grid.SetRow(e, row); Grid.SetColumn(e, col); Grid.SetRowSpan(e, rows); Grid.SetColumnSpan(e, cols); panel.Children.Add(e); }
			Put(rootGrid, new StackPanel { Children = { topMenu, MainMenu } }, 0, 0, 1, 3);
			Put(rootGrid, legacyHost, 1, 0, 1, 1);
			ScrollBar.Orientation = Orientation.Horizontal;
			Put(rootGrid, ScrollBar, 2, 0, 1, 1);
			ContentGrid.Width = 160;
			Put(rootGrid, ContentGrid, 1, 1, 2, 1);
			ContentGrid.Children.Add(canvasHost);
			colorGrid.Children.Add(colorPreviewRect);
			previewBorder.Child = previewText; lineBorder.Child = lineLabel; alertBorder.Child = enableToggle; toggleBorder.Child = timeframeComboBox;
			var names = new Dictionary<object, string>();
			foreach (var f in typeof(ChartWindow).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
				if (f.GetValue(this) is FrameworkElement fe && !names.ContainsKey(fe)) names[fe] = f.Name;
			for (int i = 0; i < CanvasIds.Length; i++)
			{
				var fe = (FrameworkElement)elements[CanvasIds[i]];
				// Names key the canvas's saved layout (DesignerCanvas.ApplySettings), as x:Name would.
				if (names.TryGetValue(fe, out string n)) fe.Name = n;
				Canvas.SetLeft(fe, 4); Canvas.SetTop(fe, 4 + 28 * i); fe.Width = 150; fe.Height = 24;
				canvasHost.Children.Add(fe);
			}
			PropertyPanel.Width = 300;
			PropertyPanel.RowDefinitions.Add(new RowDefinition());
			PropertyPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			Put(rootGrid, PropertyPanel, 1, 2, 2, 1);
			PropertyPanel.Children.Add(mainTabControl);
			Put(PropertyPanel, (UIElement)elements[159], 1, 0, 1, 1);
			buttonPanel.Children.Add(saveButton); buttonPanel.Children.Add(closeButton);
			DockPanel.SetDock(buttonPanel, Dock.Bottom);
			generalTab.Content = new DockPanel { Children = { buttonPanel, SettingsGrid } };
			appearanceTab.Content = ClusterSettingsGrid;
			advancedTab.Content = TradingSettingsGrid;
			mainTabControl.Items.Add(generalTab); mainTabControl.Items.Add(appearanceTab); mainTabControl.Items.Add(advancedTab);
			Content = rootGrid;
		}
	}
}
