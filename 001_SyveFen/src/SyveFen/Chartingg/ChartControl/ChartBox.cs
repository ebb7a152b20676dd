/*
 * Partial chart control built on PictureBox that holds chart, cluster and drawing settings in
 * public fields and keeps trading overlays in TradingObjects. Order, trade and position updates
 * arrive through ReceiveOrders, ReceiveMyTrades and ReceivePnL, and each one adds, replaces or
 * updates the matching DrawingObject entries in that list. ReceiveOrders then redraws with
 * DrawNow. SetPortfolio stores a portfolio and replays the current Orders through ReceiveOrders so
 * the sell-side filter uses the new portfolio. Orders, TradingObjects and Panels serve as lock
 * objects on some of these paths, and most public methods catch and discard any exception, so
 * callers never see a failure.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Media.TextFormatting;
using SyveFen.DrawingObjects;
using SyveFen.Indicators.other;
using OBVENO.Common;
using OBVENO.Indicators;
using OBVENO.Types;
using OBVENO.DataFeedsCore;
using MoreLinq;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace SyveFen.Chartingg.ChartControl
{
    public partial class ChartBox : PictureBox, INotifyPropertyChanged
    {
        #region Public Field

        public const int ВысотаТекстаНаОси = 15;
        public bool FastOrderEntryEnabled;
        public bool IsSpread;
        public SpreadInstrument _spread;
        public bool _isContinious;
        /// <summary>
        /// Created in the constructor with this control as its argument; the constructor also
        /// subscribes to that worker type's static crosshair event.
        /// </summary>
        public SyveFen.ChartBoxKeysAndMouseWorker _keysWorker;
        public bool ScaleByLowerValue;
        public DateTime LastTickTime;
        public bool ShowingDigital;
        public bool UseOpacility;
        public AllPriceInterval HistogramInterval;
        public LinkedWindowsMode LinkedWindowsMode;
        public PaintingMode PaintingMode;
        public Point LastMousePosition;
        public int ТекущаяЦенаНаКоторуюНаведенаМышь;
        public int НомерВыделенногоМышьюТрейда;
        public bool ИзменилиШиринуВРучную;
        public int OrderFlowFilter;
        public int OpenOffset;
        public int CumulativeTradesFilter;
        public int MaxCumulativeTradesFilter;
        public ChartPeriod ChartType;
        public Rectangle ОбластьОтрисовкиКластеров;
        public double КоличествоБаров;
        public Point ПравыйВерхнийУгол;
        public int НижняяЦена;
        public Point ПравыйНижнийУгол;
        public BarsType BarsType;
        public int НомерПоследнейСвечки;
        public Instrument Instrument;
        public CandleCreator CandleCreator;
        public bool ChartTraderIsEnabled;
        public bool Historical;
        public PressedCrossHair _pressedCrossHair;
        public int _lastPrice;
        public int _номерСтолбцагдебыламышь;
        public IPanel _selectedPanel;
        public int _количествоЦен;
        public int _верхняяЦена;
        public IChart _chartForm;
        public int CurrentCandle;
        public int additionalX;
        public int additionalY;
        public int _histLeftX;
        /// <summary>
        /// Holds the OrderPlacer added by the constructor plus MyTradeObject, OrderObject and
        /// PositionObject entries. Each Receive method removes or updates only its own type, so the
        /// entries of the other types survive.
        /// </summary>
        public List<DrawingObject> TradingObjects = new List<DrawingObject>();
        /// <summary>
        /// Added to TradingObjects once, in the constructor. None of the removal calls shown match
        /// its type, so it stays in the list.
        /// </summary>
        public OrderPlacer OrderPlacer = new OrderPlacer();
        public bool IsMouseLeave = true;

        #endregion


        #region Public Properies

        /// <summary>
        /// Reads and writes isShown directly, which starts as true; setting it raises no change
        /// notification.
        /// </summary>
        public bool IsVisible
        {
            get { return isShown; }
            set { isShown = value; }
        }

        /// <summary>
        /// Only this setter raises PropertyChanged here. Assigning tradingOptions directly would
        /// bypass any listener.
        /// </summary>
        public ChartTradingSettings TradingSettings
        {
            get { return tradingOptions; }
            set
            {
                tradingOptions = value;
                OnPropertyChanged(StringTable.Get(-1745239813));
            }
        }

        /// <summary>
        /// Read-only view of Settings.PriceOffset, so replacing Settings changes what it returns.
        /// </summary>
        public int DefaultoffsetX
        {
            get { return Settings.PriceOffset; }
        }

        /// <summary>
        /// The field is always updated, but the selector on _chartForm is only touched when a form
        /// is attached.
        /// </summary>
        public int CountOpenedWindows
        {
            get { return countOpenedWindows; }
            set
            {
                countOpenedWindows = value;
                if (_chartForm != null)
                {
                    // At zero the selector is hidden and LinkedWindowsMode is reset to its default
                    // value. The early return skips the line that shows the selector.
                    if (countOpenedWindows == 0)
                    {
                        _chartForm.LinkedModeSelectorVisibility = false;
                        LinkedWindowsMode = default(LinkedWindowsMode);
                        return;
                    }

                    _chartForm.LinkedModeSelectorVisibility = true;
                }
            }
        }

        #endregion


        #region Events

        public event Action<bool> TradingFromChartStateChanged;
        public event Action<BarsType> OnChangeChartType;
        public event HistoryDiapasonChangedHandler OnHistoryDiapasonChanged;

        #endregion


        #region Trading and Color Fields

        private Color timeLabelColor = Color.Gray;
        /// <summary>
        /// ReceiveOrders replaces this list with a filtered copy that keeps only orders whose
        /// status is Placed.
        /// </summary>
        protected List<Order> Orders = new List<Order>();
        private Color priceLineColor = Color.Gray;
        private Color askColor = Color.Green;
        private Color bidColor = Color.Red;
        /// <summary>
        /// Set by ReceivePnL to the latest position, outside the lock it takes on TradingObjects.
        /// </summary>
        protected Position CurrentPosition = new Position();
        private Color sessionLineColor = Color.FromArgb(150, 71, 6);
        /// <summary>
        /// ReceiveOrders compares each sell order's Portfolio to this field with ==, and
        /// SetPortfolio replaces it.
        /// </summary>
        private Portfolio portfolio = new Portfolio();
        private Color gridColor = Color.Gray;

        #endregion


        #region Private Fields

        private ChartTradingSettings tradingOptions = new ChartTradingSettings();
        private ChartTemplate chartTemplate;
        private bool isShown = true;
        private bool isTemplateCached;
        private SpreadDataFeed tickSource;
        private int counter;
        private int clusterMinA;
        private int clusterMinB;
        private int clusterMinC;
        private int clusterMinD;
        private int clusterMinE;
        private int clusterMinF;
        private int clusterMinG;
        private double maxPriceOverride;
        private double minPriceOverride;
        private bool extendToLastCandle;
        private BigTradeSubscription instrumentFeed;
        private bool isReloadPending;
        private int countOpenedWindows;
        private Thread workerThread;
        private BigTradeSubscription cumulativeFeed;
        private Rectangle lastFilledRect;
        private DateTime lastUpdateTime;
        public readonly List<DrawingObject> _tempDrawingObjects = new List<DrawingObject>();
        private Candle contractCandle = new Candle();
        private Candle currentMonthCandle = new Candle();
        private Candle currentWeekCandle = new Candle();
        private Candle currentDayCandle = new Candle();
        private Candle lastDayCandle = new Candle();
        private Candle lastWeekCandle = new Candle();
        private Candle lastMonthCandle = new Candle();
        private string _currentState = string.Empty;
        /// <summary>
        /// AutoReset means each Set releases a single waiting thread, and then the handle returns
        /// to non-signalled on its own.
        /// </summary>
        private readonly EventWaitHandle tickWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        private Font regularFont = new Font(StringTable.Get(-1745239827), 9f, FontStyle.Regular, GraphicsUnit.Point, 204);
        private Font boldFont = new Font(StringTable.Get(-1745239827), 9f, FontStyle.Bold, GraphicsUnit.Point, 204);
        private bool templateReloadNeeded = true;
        private readonly object syncLock = new object();
        public SelectedObject _selectedObject = SelectedObject.None;

        #endregion

        #region Chart Settings

        /// <summary>
        /// Divisor used by ScaleValue. A value of 1 makes ScaleValue return its input unchanged.
        /// </summary>
        public int ChartScale = 1;
        public ClusterVisualizationType ClusterVisualizationType = ClusterVisualizationType.BidAskLadder;
        public bool ShowValueArea = true;
        public ChartColorSettings Settings = new ChartColorSettings();
        public AllPriceInterval DefaultAllPriceInterval = AllPriceInterval.CurrentDay;
        public bool ShowHistogram = true;
        public bool ShowTxtMouse = true;
        public ClusterType TypeHistogram = ClusterType.DotNetVolumeHistogram;
        public HistoryVerticalLine FirstHistoricalLine = new HistoryVerticalLine {IsUnderCursor = false};
        public HistoryVerticalLine SecondHistoricalLine = new HistoryVerticalLine {IsUnderCursor = false};
        public int DefaultClusterHeight = 13;


        public TF MinuteInterval = TF.Min5;
        public int CustomMinuteInterval = 3;
        public int TickTrend = 2;
        public int TickReversal = 6;
        public int TickPeriod = 144;
        public int VolumePeriod = 500;
        public int DeltaPeriod = 300;
        public int RangePeriod = 4;
        public int ReversalBarsProveValue = 7;
        public int ReversalBarsValue = 4;
        public int SecondsBarsValue = 10;
        public readonly Font TxtFont = new Font(StringTable.Get(-1745239280), 9f, FontStyle.Regular, GraphicsUnit.Point, 204);
        public string Format = StringTable.Get(-1745239260);
        public double Step = 0.0001;
        public readonly Font Axisfont = new Font(StringTable.Get(-1745239280), 8f, FontStyle.Regular, GraphicsUnit.Point, 204);
        public List<Candle> Candles = new List<Candle>();
        public List<IPanel> Panels = new List<IPanel>();
        public int ШиринаБаров = 5;
        public double ВысотаСтрок = 10;
        public int OffsetX = 100;
        public string State = StringTable.Get(-1745239245);
        public DateTime Enddate = DateTime.Now;
        public DateTime BeginDate = DateTime.Now;
        public int DaysToLoad = 3;
        public StringFormat StringAxisFormat = new StringFormat
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter
        };

        public StringFormat StringLeftFormat = new StringFormat
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter,
            FormatFlags = StringFormatFlags.NoWrap
        };

        public StringFormat StringRightFormat = new StringFormat
        {
            Alignment = StringAlignment.Far,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter,
            FormatFlags = StringFormatFlags.NoWrap
        };
        public ClusterSettings ClusterSettings = new ClusterSettings();
        public List<DrawingObject> DrawingObjects = new List<DrawingObject>();
        public int FirstBarX = -1;
        private Candle customCandle = new Candle(DateTime.Now);
        private bool hoverChanged = true;
        public HistoryDiapason _historyDiapason = new HistoryDiapason();

        #endregion

        #region Drawing Fields

        public int _axisWidth = 55;
        private readonly StringFormat centerFormat = new StringFormat
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter,
            FormatFlags = StringFormatFlags.NoWrap
        };

        private int _barsInPage = 1000;
        public int ВысотаНижнейОси = 21;
        private bool useSpreadEndDate = true;
        private Brush lastFillBrush = new SolidBrush(Color.Red);
        public Color _axisTextColor = Color.Black;
        public Color _backGround = Color.Black;
        private readonly DrawBatch gridBatch = new DrawBatch();
        private readonly DrawBatch axisBatch = new DrawBatch();
        public int РасстояниеМеждуБарами = 1;

        #endregion

        /// <summary>
        /// Any exception during setup is swallowed, so a partly initialised control can still be
        /// returned.
        /// </summary>
        public ChartBox()
        {
            try
            {
                _keysWorker = new SyveFen.ChartBoxKeysAndMouseWorker(this);
                // Subscribes to a static event, which keeps a reference to this instance until the
                // handler is removed.
                SyveFen.ChartBoxKeysAndMouseWorker.OnGlobalCrosshairMove += UpdateHoverState;
                MouseWheel += new MouseEventHandler(OnMouseWheel);
                // Registers the order placer as a trading object before any orders, trades or
                // positions arrive.
                TradingObjects.Add(OrderPlacer);
            }
            catch
            {
            }
        }

        #region Methods

        #region Public Methods

        /// <summary>
        /// Removes only MyTradeObject entries; order, position and placer objects stay.
        /// </summary>
        public void ClearMyTrades()
        {
            try
            {
                TradingObjects.RemoveAll(e => e is MyTradeObject);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Static, so this list and copiedInstrument are shared by every ChartBox in the process.
        /// </summary>
        private static List<DrawingObject> copiedObjects = new List<DrawingObject>();

        private static Instrument copiedInstrument = null;

        /// <summary>
        /// Appends one MyTradeObject per trade and never replaces existing ones, so the same trade
        /// sent twice is drawn twice. Call ClearMyTrades first to rebuild the list.
        /// </summary>
        public void ReceiveMyTrades(List<MyTrade> trades)
        {
            try
            {
                foreach (MyTrade myTrade in trades)
                {
                    TradingObjects.Add(new MyTradeObject(myTrade, null, null));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds every OrderObject from the supplied list. Orders at the same level share one
        /// object per side, and the chart redraws at the end.
        /// </summary>
        public virtual void ReceiveOrders(List<Order> orders)
        {
            try
            {
                lock (Orders)
                {
                    // GetRange builds a new list before Orders is replaced. SetPortfolio passes
                    // Orders itself, so the filter reads a copy rather than the field being
                    // reassigned. Orders whose Status delegate is null are dropped along with any
                    // order not Placed.
                    Orders = orders.GetRange(0, orders.Count).Where(o => o.Status != null && o.Status() == OrderStatus.Placed).ToList();
                }

                // Clears the previous order overlays so that a cancelled or filled order, which
                // the Placed filter has already dropped, disappears from the chart.
                TradingObjects.RemoveAll(e => e is OrderObject);

                // Groups buy orders by level. For example, two buy limits at 100.5 and a buy stop
                // triggering at 100.5 all fall under key 100.5 and become one OrderObject.
                Dictionary<decimal, List<Order>> buyOrdersForPrices = new Dictionary<decimal, List<Order>>();
                foreach (Order order in Orders.Where(o => o.Direction == OrderDirections.Buy))
                {
                    decimal price = order.Price;
                    // Stop and StopLimit orders are placed at their trigger price instead of their
                    // limit price.
                    if (order.Type == OrderTypes.Stop || order.Type == OrderTypes.StopLimit)
                        price = order.TriggerPrice;

                    if (!buyOrdersForPrices.ContainsKey(price))
                        buyOrdersForPrices.Add(price, new List<Order>());

                    buyOrdersForPrices[price].Add(order);
                }

                Dictionary<decimal, List<Order>> sellOrdersForPrices = new Dictionary<decimal, List<Order>>();
                // Only sell orders whose Portfolio equals the current portfolio field are grouped
                // here.
                foreach (Order order in Orders.Where(e => e.Portfolio == portfolio && e.Direction == OrderDirections.Sell))
                {
                    decimal price = order.Price;
                    if (order.Type == OrderTypes.Stop || order.Type == OrderTypes.StopLimit)
                        price = order.TriggerPrice;

                    if (!sellOrdersForPrices.ContainsKey(price))
                        sellOrdersForPrices.Add(price, new List<Order>());

                    sellOrdersForPrices[price].Add(order);
                }

                // Each buy group is created with 0 as the second constructor argument.
                foreach (var group in buyOrdersForPrices) TradingObjects.Add(new OrderObject(group.Value, 0, null, null) { Owner = this });

                // A sell group gets 1 when a buy group exists at the same key, and 0 otherwise.
                // For example, with a buy group at 101 and sell groups at 101 and 102, the 101
                // sell gets 1 and the 102 sell gets 0.
                foreach (var group in sellOrdersForPrices) TradingObjects.Add(new OrderObject(group.Value, buyOrdersForPrices.ContainsKey(group.Key) ? 1 : 0, null, null) { Owner = this });

                // Redraws after the overlays change so that removed and added order objects show
                // at once.
                DrawNow(true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the portfolio first so that the ReceiveOrders call below filters sell orders
        /// against the new one.
        /// </summary>
        public void SetPortfolio(Portfolio portfolio)
        {
            try
            {
                this.portfolio = portfolio;
                // Passes the current Orders list back in, which regroups the orders already held
                // without new data.
                ReceiveOrders(Orders);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps at most one PositionObject in TradingObjects: it updates the first one found, or
        /// adds one if none exists.
        /// </summary>
        public void ReceivePnL(Position position)
        {

            try
            {
                // Locks TradingObjects so the lookup and the add or update happen as one step for
                // other code that locks the same list.
                lock (TradingObjects)
                {
                    var position1 = (PositionObject)TradingObjects.FirstOrDefault(e => e is PositionObject);
                    if (position1 == null)
                        TradingObjects.Add(new PositionObject(position, null, null));
                    else
                        position1.Position = position;
                }

                CurrentPosition = position;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only raises TradingFromChartStateChanged. The null-conditional call does nothing when
        /// there are no subscribers.
        /// </summary>
        public void SetTradingState(bool state)
        {
            try
            {
                TradingFromChartStateChanged?.SafeInvoke(state);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Integer-divides a value by ChartScale after shifting it by the remainder: up when
        /// ScaleByLowerValue is false, down when it is true.
        /// </summary>
        public int ScaleValue(int value)
        {
            if (ChartScale == 1)
                return value;

            // Example with ChartScale 3 and value 8: the remainder is 2, giving (8 + 2) / 3 = 3,
            // or (8 - 2) / 3 = 2 when ScaleByLowerValue is true.
            int remainder = value % ChartScale;
            if (ScaleByLowerValue)
                remainder *= -1;

            // Integer division truncates. With value 7 and ChartScale 3, both modes return 2: (7 +
            // 1) / 3 and (7 - 1) / 3 both truncate to 2.
            return (value + remainder) / ChartScale;
        }

        /// <summary>
        /// Locks Panels so that adding a panel does not interleave with other code that locks the
        /// same list.
        /// </summary>
        public void AddPanel(IPanel panel)
        {
            lock (Panels)
            {
                // Hooks the panel's change event to AttachIndicator before the panel becomes
                // visible in Panels.
                panel.OnChangingPanel += AttachIndicator;
                Panels.Add(panel);
            }
        }

        #endregion

        #endregion
    }
}
