/*
 * Holds the state of the chart window class: the chart core, a thread with its wait handle, drag
 * and mouse positions, display flags, child windows and strategies, a WinForms context menu with
 * its items, WPF controls named in markup, and static indicator filters. No logic runs here;
 * fields marked readonly are fixed once construction ends, while the internal control fields stay
 * assignable so IComponentConnector can fill them when markup is connected. The aliases above
 * settle which same-named type each field uses: WinForms for the context menu types, the WPF
 * Label, and the Xceed PropertyGrid class rather than its namespace.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using OBVENO.Common.Logging;
using OBVENO.Indicators;
using OBVENO.Strategies;
using OBVENO.View;
using SyveFen.Chartingg;
using SyveFen.DrawingObjects;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using ToolStripSeparator = System.Windows.Forms.ToolStripSeparator;
using Label = System.Windows.Controls.Label;
using PropertyGrid = Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid;

namespace ChartWindows
{
	[Guid("E10D583E-1D38-4868-BE17-2E1D86CFFDEF")]
	public sealed partial class ChartWindow : StyledWindow, ILayoutItem, ILoggerSource, IInstrumentObserver, IChartWindow, INotifyPropertyChanged, IComponentConnector
	{

		/// <summary>
		/// Public and readonly, so outside code can use and change the chart object but cannot
		/// replace the reference after the constructor finishes.
		/// </summary>
		public readonly ChartCore Chart;

		/// <summary>
		/// Plain bool fields start as false, so every flag declared here reads false until code
		/// sets it.
		/// </summary>
		private bool isInitialized;

		/// <summary>
		/// A Thread can be started only once, and a readonly field cannot take a new one, so this
		/// field gives each window at most one such thread over its lifetime.
		/// </summary>
		private readonly Thread updateThread;

		/// <summary>
		/// An EventWaitHandle lets one thread block until another sets it; whether it resets itself
		/// after releasing a waiter depends on the EventResetMode it was created with.
		/// </summary>
		private readonly EventWaitHandle chartUpdateSignal;

		/// <summary>
		/// Readonly fixes only the list reference: items can still be added and removed, and
		/// List&lt;T&gt; has no locking of its own, so use from more than one thread needs outside
		/// synchronisation.
		/// </summary>
		private readonly List<KeyEventArgs> pressedKeys;

		private readonly List<IStrategy> strategies;

		private readonly HotKeyHandler settingsStore;

		private readonly ChartRedrawBox chartRefresher;

		private bool isDragging;

		/// <summary>
		/// Keeping the drag start apart from the last mouse position lets both the total offset and
		/// the step since the previous event be derived; for a start at 100, a last position of 130
		/// and a new one at 140, those are 40 and 10.
		/// </summary>
		private int dragStartX;

		private int dragStartY;

		private int lastMouseX;

		private int lastMouseY;

		/// <summary>
		/// String fields start as null, not empty, until assigned.
		/// </summary>
		private string templateName;

		private string instrumentLabel;

		private string statusText;

		private bool isPaused;

		private bool isReadOnly;

		/// <summary>
		/// Each child window list is readonly, so the list object lives as long as the window while
		/// its contents change.
		/// </summary>
		private readonly List<TickClusterWindow> openedWindows;

		private readonly List<TapeWindow> indicatorPanels;

		private readonly List<SpreadTapeWindow> spreadTapeWindows;

		private bool showGrid;

		private bool showVolume;

		private bool showCrosshair;

		/// <summary>
		/// Not readonly, so either hub can be swapped for another instance or set to null after
		/// construction.
		/// </summary>
		private MarketEventHub eventSource;

		private MarketEventHub secondarySeries;

		private ChangeNotifier chartLoader;

		/// <summary>
		/// Two separate ChartTemplate references; nothing in the type forces currentTemplate and
		/// editedTemplate to point at the same object or at different ones.
		/// </summary>
		private SyveFen.ChartTemplate currentTemplate;

		private int selectedIndex;

		/// <summary>
		/// The context menu and its items are readonly, so each is created once, during
		/// construction, and kept for the window's lifetime.
		/// </summary>
		private readonly ContextMenuStrip chartContextMenu;

		private readonly ToolStripMenuItem addIndicatorMenu;

		private readonly ToolStripSeparator addIndicatorSeparator;

		private readonly ToolStripMenuItem removeMenu;

		private readonly ToolStripMenuItem moveUpMenu;

		private readonly ToolStripMenuItem moveDownMenu;

		private readonly ToolStripMenuItem duplicateMenu;

		private readonly ToolStripMenuItem deleteMenu;

		private readonly ToolStripMenuItem renameMenu;

		private readonly ToolStripMenuItem exportMenu;

		private readonly ToolStripMenuItem importMenu;

		private readonly ToolStripMenuItem resetMenu;

		private readonly ToolStripMenuItem lockMenu;

		private readonly ToolStripMenuItem unlockMenu;

		private readonly ToolStripMenuItem minuteMenu;

		private readonly ToolStripMenuItem hideLegendMenu;

		private readonly ToolStripMenuItem zoomInMenu;

		private readonly ToolStripMenuItem zoomOutMenu;

		private readonly ToolStripMenuItem fitToScreenMenu;

		private readonly ToolStripMenuItem autoScaleMenu;

		private readonly ToolStripMenuItem logScaleMenu;

		private readonly ToolStripMenuItem gridMenu;

		private readonly ToolStripMenuItem volumeMenu;

		private readonly ToolStripMenuItem crosshairMenu;

		private readonly ToolStripMenuItem timeAxisMenu;

		private readonly ToolStripMenuItem priceAxisMenu;

		private readonly ToolStripMenuItem colorsMenu;

		private readonly ToolStripMenuItem backgroundColorMenu;

		private readonly ToolStripMenuItem gridColorMenu;

		private readonly ToolStripMenuItem candleColorMenu;

		private readonly ToolStripMenuItem textColorMenu;

		private readonly ToolStripMenuItem fontMenu;

		private readonly ToolStripMenuItem fontSizeMenu;

		private readonly ToolStripMenuItem lineWidthMenu;

		private readonly ToolStripMenuItem precisionMenu;

		private readonly ToolStripMenuItem timeframeMenu;

		private readonly ToolStripSeparator historySeparator;

		private readonly ToolStripMenuItem historyMenu;

		private readonly ToolStripSeparator drawingSeparator;

		private readonly ToolStripSeparator templateSeparator;

		private readonly ToolStripMenuItem undoMenu;

		private readonly ToolStripMenuItem redoMenu;

		private readonly ToolStripMenuItem clearDrawingsMenu;

		private readonly ToolStripMenuItem saveTemplateMenu;

		private readonly ToolStripSeparator loadSeparator;

		private readonly ToolStripMenuItem loadTemplateMenu;

		private readonly ToolStripMenuItem deleteTemplateMenu;

		/// <summary>
		/// Unlike the menu items around it, selectedMenu is not readonly, so it can point at
		/// different items over time and is null until assigned.
		/// </summary>
		private ToolStripMenuItem selectedMenu;

		private readonly ToolStripMenuItem copyMenu;

		private readonly ToolStripSeparator copySeparator;

		private readonly ToolStripMenuItem pasteMenu;

		private readonly ToolStripMenuItem cutMenu;

		private readonly ToolStripMenuItem selectAllMenu;

		private readonly ToolStripMenuItem printMenu;

		private readonly ToolStripSeparator helpSeparator;

		private readonly ToolStripMenuItem helpMenu;

		private readonly ToolStripMenuItem aboutMenu;

		private readonly ToolStripMenuItem feedbackMenu;

		private readonly ToolStripMenuItem shortcutsMenu;

		private readonly ToolStripMenuItem tutorialMenu;

		private readonly ToolStripMenuItem buyOrderItem;

		private readonly ToolStripMenuItem licenseMenu;

		private readonly ToolStripMenuItem exitMenu;

		private readonly ToolStripMenuItem closeMenu;

		private string caption;

		private Action onApply;

		/// <summary>
		/// ChartChangedArgs is reached through the ChartControl alias, which resolves to
		/// SyveFen.Chartingg.ChartControl.
		/// </summary>
		private readonly List<ChartControl.ChartChangedArgs> pendingChanges;

		/// <summary>
		/// Until assigned this holds default(DateTime), which is DateTime.MinValue, so elapsed time
		/// measured from it comes out very large.
		/// </summary>
		private DateTime lastAutoScaleTime;

		/// <summary>
		/// Null whenever no handler is stored, so it must be checked before being invoked.
		/// </summary>
		private PropertyChangedEventHandler propertyChangedHandler;

		private Action captionHandler;

		/// <summary>
		/// This field and the control fields after it are internal and not readonly, so they can be
		/// assigned after construction; through IComponentConnector.Connect, WPF hands elements
		/// named in markup to fields like these.
		/// </summary>
		internal ChartWindow windowRoot;

		internal Grid rootGrid;

		internal MenuItem fileMenu;

		internal MenuItem editMenu;

		internal MenuItem viewMenu;

		internal MenuItem toolsMenu;

		internal MenuItem themeMenu;

		internal MenuItem languageMenu;

		internal MenuItem reportMenu;

		internal MenuItem accountMenu;

		internal MenuItem notificationMenu;

		internal MenuItem windowMenu;

		internal Viewbox previewBox;

		internal MenuItem zoomMenu;

		internal ComboBox templateComboBox;

		internal RadioButton solidLineRadio;

		internal RadioButton dashedLineRadio;

		internal RadioButton dottedLineRadio;

		internal RadioButton noLineRadio;

		internal RadioButton customLineRadio;

		/// <summary>
		/// C# is case-sensitive, so ShowVolumeCheckBox and showVolumeCheckBox are two distinct
		/// fields that can hold different controls.
		/// </summary>
		internal CheckBox ShowVolumeCheckBox;

		internal CheckBox showVolumeCheckBox;

		internal CheckBox ShowProfileCheckBox;

		internal CheckBox ShowHistogramCheckBox;

		internal Path ModeIconPath;

		internal Path OutlineModeIconPath;

		internal Path SolidModeIconPath;

		internal Path LineModeIconPath;

		internal MenuItem sizeMenu;

		internal MenuItem styleMenu;

		internal IntegerUpDown periodUpDown;

		internal CheckBox enableAlertsCheckBox;

		internal MenuItem alertsMenu;

		internal WindowsFormsHost legacyHost;

		internal ScrollBar ScrollBar;

		internal Menu MainMenu;

		internal MenuItem indicatorsMenu;

		internal MenuItem oscillatorsMenu;

		internal MenuItem overlaysMenu;

		internal MenuItem volumeIndicatorsMenu;

		internal MenuItem customIndicatorsMenu;

		internal MenuItem strategiesMenu;

		internal MenuItem backtestMenu;

		internal MenuItem optimizeMenu;

		internal MenuItem alertsSubMenu;

		internal MenuItem orderMenu;

		internal MenuItem buyMenu;

		internal MenuItem sellMenu;

		internal MenuItem stopMenu;

		internal MenuItem targetMenu;

		internal MenuItem trailingMenu;

		internal MenuItem bracketMenu;

		internal MenuItem positionMenu;

		internal MenuItem closePositionMenu;

		internal MenuItem reversePositionMenu;

		internal MenuItem marketMenu;

		internal MenuItem limitMenu;

		internal MenuItem stopLimitMenu;

		internal MenuItem ocoMenu;

		internal MenuItem icebergMenu;

		internal MenuItem twapMenu;

		internal Grid ContentGrid;

		internal DesignerCanvas canvasHost;

		internal MenuItem footerMenu;

		internal Button okButton;

		internal Button cancelButton;

		internal Button applyButton;

		internal Button resetButton;

		internal Button addButton;

		internal Button removeButton;

		internal Button upButton;

		internal Button downButton;

		internal Button editButton;

		internal Button refreshButton;

		internal Button helpButton;

		internal Label titleLabel;

		internal Label subtitleLabel;

		internal ValueDisplay foregroundColorPicker;

		internal ValueDisplay backgroundColorPicker;

		internal ValueDisplay accentColorPicker;

		internal Grid colorGrid;

		internal Rectangle colorPreviewRect;

		internal Label widthLabel;

		internal Label heightLabel;

		internal ComboBox accountBox;

		internal IntegerUpDown widthUpDown;

		internal Label opacityLabel;

		internal Label colorLabel;

		internal ComboBox fontComboBox;

		internal Border previewBorder;

		internal TextBlock previewText;

		internal Border lineBorder;

		internal Label lineLabel;

		internal ComboBox StrategyBox;

		internal Border alertBorder;

		internal ToggleSwitch enableToggle;

		internal Border toggleBorder;

		internal ComboBox timeframeComboBox;

		internal Grid PropertyPanel;

		internal TabControl mainTabControl;

		internal TabItem generalTab;

		/// <summary>
		/// Through the alias, PropertyGrid here is the Xceed control class, not the namespace that
		/// shares its name.
		/// </summary>
		internal PropertyGrid SettingsGrid;

		internal WrapPanel buttonPanel;

		internal Button saveButton;

		internal Button closeButton;

		internal TabItem appearanceTab;

		internal PropertyGrid ClusterSettingsGrid;

		internal TabItem advancedTab;

		internal PropertyGrid TradingSettingsGrid;

		/// <summary>
		/// Separate from isInitialized; setting one of the two flags leaves the other unchanged.
		/// </summary>
		private bool isComponentInitialized;

		private SyveFen.ChartTemplate editedTemplate;

		private LoggingLevel logLevel;

		/// <summary>
		/// Static, so this delegate and the filters below are shared by every ChartWindow instance;
		/// each is null until first assigned, and a value stored from one window is seen by all of
		/// them.
		/// </summary>
		private static Action<DrawingObject> drawingObjectRemover;

		/// <summary>
		/// Each filter takes an IndicatorTypeInfo and returns true for entries it accepts, so it
		/// fits anywhere a Func&lt;IndicatorTypeInfo, bool&gt; predicate is expected, such as
		/// LINQ's Where.
		/// </summary>
		private static Func<IndicatorTypeInfo, bool> isOscillatorFilter;

		private static Func<IndicatorTypeInfo, bool> emaTypeFilter;

		private static Func<IndicatorTypeInfo, bool> isVolumeFilter;

		private static Func<IndicatorTypeInfo, bool> isCustomFilter;

		private static Func<IndicatorTypeInfo, bool> atrTypeFilter;

		private static Func<IndicatorTypeInfo, bool> isVisibleFilter;

	}
}
