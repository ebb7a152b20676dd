/*
 * Draws a price ladder (depth of market) for one security and routes the user's clicks to its
 * columns and order actions. The feed pushes depth levels, best bid/ask updates, trades and order
 * lists into locked lists. OnPaint copies those lists and asks every column to draw each visible
 * price row, with a header at the top and buttons at the bottom. A timer calls OnTimerTick, which
 * moves columns forward and scrolls the ladder back toward the best bid at fixed clock intervals.
 * Order actions go through ConfirmAction and then through handler delegates that the host
 * registers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using ChartWindows;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using OBVENO.View.WPFMessageBox;
using SyveFen.Properties;
using SyveFen.TradingModule;
using SyveFen.TradingModule.Columns;
using SyveFen.TradingModule.Controls;
using Candle = SyveFen.Candle;
using MessageBox = OBVENO.View.WPFMessageBox.WPFMessageBox;

public sealed partial class DomControl : PictureBox, ILoggerSource
{
	/// <summary>
	/// Receives the summed column width and a flag; RaiseWidthChanged invokes it, and it is changed
	/// only through the compare-exchange loops below.
	/// </summary>
	private Action<int, bool> widthChanged;

	/// <summary>
	/// Rebuilt for each row during OnPaint from allOrders, so a column's Draw call sees only the
	/// orders at the row it is drawing.
	/// </summary>
	public List<Order> visibleOrders = new List<Order>();

	public bool TradingDisabled;

	public readonly List<IColumn> Columns = new List<IColumn>();

	public TradingSettings Settings = new TradingSettings();

	public Portfolio Portfolio;

	public Security Security = new Security
	{
		TickSize = 1m
	};

	/// <summary>
	/// Set for each row in OnPaint to the smallest MinimumVolume among that row's buy trackers; 0
	/// means no tracker matched.
	/// </summary>
	public decimal topBuyPrice;

	public decimal topSellPrice;

	public int maxAskVolume;

	public int maxBidVolume;

	private List<Order> activeOrders = new List<Order>();

	public List<Order> levelOrders = new List<Order>();

	public Position Position = new Position();

	private DateTime nextAutoCenterTime;

	private bool autoCenterPending;

	private int lastCountdown;

	public readonly ActiveWindow Host;

	public Tick lastTick = new Tick
	{
		Print = new MarketData()
	};

	private decimal lastCenterPrice;

	/// <summary>
	/// Copies of askLevels and bidLevels taken at the start of OnPaint, so FindSnapshotLevel reads
	/// them without locking while the feed thread keeps writing.
	/// </summary>
	private List<OBVENOMarketDepthEventArgs> askSnapshot;

	private List<OBVENOMarketDepthEventArgs> bidSnapshot;

	private OBVENOMarketDepthEventArgs bestBid;

	private OBVENOMarketDepthEventArgs bestAsk;

	/// <summary>
	/// Copies of askBook and bidBook taken in OnPaint, for FindBookLevel.
	/// </summary>
	private List<OBVENOMarketDepthEventArgs> askBookSnapshot = new List<OBVENOMarketDepthEventArgs>();

	private List<OBVENOMarketDepthEventArgs> bidBookSnapshot = new List<OBVENOMarketDepthEventArgs>();

	/// <summary>
	/// Holds the x ranges (start, end) of Limits columns, filled in OnPaint and read in
	/// OnTimerTick; both sides lock it.
	/// </summary>
	private readonly List<Pair<int, int>> limitColumnRanges = new List<Pair<int, int>>();

	private List<Order> allOrders = new List<Order>();

	private List<VolumeTracker> volumeTrackers = new List<VolumeTracker>();

	/// <summary>
	/// Holds the current depth per side, keyed by price in ticks; levels with zero volume are
	/// removed, and a nonzero level takes its price off the other side.
	/// </summary>
	private readonly List<OBVENOMarketDepthEventArgs> askLevels = new List<OBVENOMarketDepthEventArgs>();

	private readonly List<OBVENOMarketDepthEventArgs> bidLevels = new List<OBVENOMarketDepthEventArgs>();

	private readonly bool autoCenterDisabled;

	/// <summary>
	/// Sub-row pixel shift added to every row's y; SetScrollOffset turns a full row of shift into a
	/// one-tick change of topPrice.
	/// </summary>
	private int scrollOffset;

	private int visibleRowCount;

	/// <summary>
	/// Price of the top row in ticks, not in price units; row i shows (topPrice - i) * TickSize.
	/// </summary>
	private decimal topPrice;

	/// <summary>
	/// Counts timer ticks while auto-centering is pending, so the scroll steps only every 30 -
	/// AutoCenterSpeed ticks.
	/// </summary>
	private int autoCenterTicks;

	private bool initialCenterDone;

	private bool useFractionalPrices;

	private string priceFormat = string.Empty;

	/// <summary>
	/// True once ProcessMarketDepth has delivered a best level directly; while false,
	/// UpdateMarketDepthLevels copies best levels from the host.
	/// </summary>
	private bool bestLevelsReceived;

	private Action<Order> cancelOrderHandler;

	private Action<OrderDirections, OrderTypes, decimal, Security, int?> placeOrderHandler;

	private Action<Order, decimal> modifyOrderHandler;

	/// <summary>
	/// When true, mouse handlers return early, so no column receives input.
	/// </summary>
	private bool locked;

	private int totalBidVolume;

	private int totalAskVolume;

	private decimal highPrice;

	private decimal lowPrice;

	/// <summary>
	/// Last mouse position seen over the control; OnTimerTick checks its X against
	/// limitColumnRanges.
	/// </summary>
	private MouseEventArgs lastMouseArgs = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);

	/// <summary>
	/// Keep the last nonzero level for each price; zero-volume updates are not applied, and nothing
	/// in this class removes entries.
	/// </summary>
	private readonly List<OBVENOMarketDepthEventArgs> askBook = new List<OBVENOMarketDepthEventArgs>();

	private readonly List<OBVENOMarketDepthEventArgs> bidBook = new List<OBVENOMarketDepthEventArgs>();

	private LoggingLevel loggingLevel;

	public decimal TickSize => Host.TickSize;

	public event Action LoggingSettingsChanged;

	/// <summary>
	/// g turns auto-centering off for this instance; visibleRowCount uses the height at
	/// construction and is recomputed wherever centering or settings need it.
	/// </summary>
	public DomControl(ActiveWindow e, bool g = false)
	{
		Host = e;
		autoCenterDisabled = g;
		visibleRowCount = Height / Settings.RowHeight;
		base.MouseWheel += HandleMouseWheel;
		base.MouseMove += HandleMouseMove;
		// Double-click, down and up events go to every column in order, unless the control is
		// locked.
		base.MouseDoubleClick += delegate(object sender, MouseEventArgs args)
		{
			if (!IsLocked())
			{
				foreach (IColumn column in Columns)
				{
					column.MouseDoubleClick(args);
				}
			}
		};
		base.MouseDown += delegate(object sender, MouseEventArgs args)
		{
			if (!IsLocked())
			{
				foreach (IColumn column in Columns)
				{
					column.MouseDown(args);
				}
			}
		};
		base.MouseUp += delegate(object sender, MouseEventArgs args)
		{
			if (!IsLocked())
			{
				foreach (IColumn column in Columns)
				{
					column.MouseUp(args);
				}
			}
		};
		KeyPress += HandleKeyPress;
		base.MouseClick += HandleMouseClick;
	}

	/// <summary>
	/// Adds a handler with a lock-free retry: if another thread swapped the delegate between the
	/// read and the exchange, it combines again with the newer value.
	/// </summary>
	public void AddWidthChangedHandler(Action<int, bool> e)
	{
		Action<int, bool> action = widthChanged;
		Action<int, bool> action2;
		do
		{
			action2 = action;
			Action<int, bool> value = (Action<int, bool>)Delegate.Combine(action2, e);
			action = Interlocked.CompareExchange(ref widthChanged, value, action2);
		}
		while (action != action2);
	}

	public void RemoveWidthChangedHandler(Action<int, bool> e)
	{
		Action<int, bool> action = widthChanged;
		Action<int, bool> action2;
		do
		{
			action2 = action;
			Action<int, bool> value = (Action<int, bool>)Delegate.Remove(action2, e);
			action = Interlocked.CompareExchange(ref widthChanged, value, action2);
		}
		while (action != action2);
	}

	public bool IsLocked()
	{
		bool result = locked;
		return result;
	}

	public void SetLocked(bool e)
	{
		locked = e;
	}

	public OBVENOMarketDepthEventArgs GetBestBid()
	{
		return bestBid ?? new OBVENOMarketDepthEventArgs();
	}

	public void SetBestBid(OBVENOMarketDepthEventArgs e)
	{
		bestBid = e;
	}

	public OBVENOMarketDepthEventArgs GetBestAsk()
	{
		return bestAsk ?? new OBVENOMarketDepthEventArgs();
	}

	public void SetBestAsk(OBVENOMarketDepthEventArgs e)
	{
		bestAsk = e;
	}

	/// <summary>
	/// Clearing the flags makes the next depth batch center the ladder again and fill in missing
	/// best levels from that batch.
	/// </summary>
	public void ClearBestLevels()
	{
		OBVENOMarketDepthEventArgs noBid = null;
		OBVENOMarketDepthEventArgs noAsk = null;
		SetBestAsk(noAsk);
		SetBestBid(noBid);
		initialCenterDone = false;
		bestLevelsReceived = false;
	}

	public void ResetHoverState()
	{
		// A position of (-1,-1) makes IsMouseInRectangle fail for any rectangle at non-negative
		// coordinates, so no column still shows a hover.
		lastMouseArgs = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
		foreach (IColumn column in Columns)
		{
			column.OnMouseLeave();
		}
	}

	protected override void OnMouseEnter(EventArgs e)
	{
	}

	protected override void OnMouseLeave(EventArgs e)
	{
		ResetHoverState();
	}

	public decimal GetHostTickSize()
	{
		return Host.TickSize;
	}

	private int GetScrollOffset()
	{
		return scrollOffset;
	}

	/// <summary>
	/// Carries at most one row per call. For example, with RowHeight 20, an offset of 18 plus a
	/// step of 3 gives 21, so topPrice rises by one and the offset becomes 1.
	/// </summary>
	private void SetScrollOffset(int e)
	{
		int num = e;
		if (num >= Settings.RowHeight)
		{
			topPrice += 1m;
			num -= Settings.RowHeight;
		}
		if (num <= -Settings.RowHeight)
		{
			topPrice -= 1m;
			num += Settings.RowHeight;
		}
		scrollOffset = num;
	}

	public void NotifyInstrumentChanged()
	{
		foreach (HistogramColumn column in Columns.OfType<HistogramColumn>())
		{
			column.OnChangeInstrument();
		}
	}

	/// <summary>
	/// Reads a template from the data folder, applies it, then recomputes rows and notifies the
	/// columns. Any exception, including a missing file, is swallowed.
	/// </summary>
	public void LoadTemplateFromFile()
	{
		try
		{
			string path = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879494371));
			string path2 = Path.Combine(path, ResourceStrings.LookupString(-1879494390));
			string json = File.ReadAllText(path2);
			DomTemplate e = JSONHelper.Deserialize<DomTemplate>(json);
			ApplyTemplate(e);
			ApplySettings();
		}
		catch (Exception)
		{
		}
	}

	public void RaiseWidthChanged(bool e)
	{
		// Reports the sum of all column widths, so the host can size itself to fit the columns.
		int num = Columns.Sum(column => column.Width);
		widthChanged.SafeInvoke(num, e);
	}

	public Candle GetCandle(HistogramInterval e)
	{
		return Host.GetHistogramCandle(e);
	}

	public Window GetHostWindow()
	{
		return Host.GetWindow();
	}

	public void OnTimerTick()
	{
		try
		{
			foreach (IColumn column in Columns)
			{
				column.OnTimer();
			}
			// Runs when the scheduled time has passed. While nextAutoCenterTime still holds its
			// default (year 1), the first pass only sets the schedule and does not start a scroll.
			if (DateTime.Now >= nextAutoCenterTime)
			{
				if (nextAutoCenterTime.Year != 1)
				{
					autoCenterPending = true;
				}
				// Rounds the time of day down to a multiple of the interval and adds one interval.
				// For example, at 37 s with a 15 s interval: 37 - 7 = 30, so the next time is 45 s
				// past midnight.
				double totalSeconds = (DateTime.Now - DateTime.Today).TotalSeconds;
				double num = totalSeconds;
				double num2 = num - num % (double)Settings.AutoCenterIntervalSec;
				nextAutoCenterTime = DateTime.Today.AddSeconds(num2 + (double)Settings.AutoCenterIntervalSec);
			}
			else
			{
				TimeSpan timeSpan = nextAutoCenterTime - DateTime.Now;
				// Converts the remaining seconds by rounding and informs the host only when the
				// whole-second value changes and is 5 or less.
				int num3 = Convert.ToInt32(timeSpan.TotalSeconds);
				if (num3 != lastCountdown)
				{
					lastCountdown = num3;
					if (lastCountdown <= 5)
					{
						Host.ShowAutoCenterCountdown(num3);
					}
				}
			}
			if (!autoCenterPending)
			{
				return;
			}
			// Scrolls in small steps across many ticks instead of jumping. A higher
			// AutoCenterSpeed lowers the 30-tick threshold, so the steps come more often.
			autoCenterTicks++;
			if (autoCenterTicks < 30 - Settings.AutoCenterSpeed)
			{
				return;
			}
			autoCenterTicks = 0;
			if (autoCenterDisabled || GetBestBid() == null || GetBestBid().price == 0)
			{
				return;
			}
			if (topPrice == 0m)
			{
				CenterOnBestBid();
			}
			visibleRowCount = Height / Settings.RowHeight;
			int num4;
			// The target top row puts the best bid in the middle; visibleRowCount / 2 is integer
			// division, so 25 rows give an offset of 12.
			int num5 = GetBestBid().price + visibleRowCount / 2;
			// Distance as a percent of control height. For example, 5 rows of 20 px in a 400 px
			// control is 25%, so the step is 3 px; distances above 30% use 4 px.
			decimal num6 = Math.Abs(num5 - topPrice) * (decimal)Settings.RowHeight * 100m / (decimal)Height;
			num4 = 4;
			if (num6 <= 10m)
			{
				num4 = 1;
			}
			else if (num6 <= 20m)
			{
				num4 = 2;
			}
			else if (num6 <= 30m)
			{
				num4 = 3;
			}
			if (num5 == topPrice)
			{
				autoCenterPending = false;
				return;
			}
			// When the pointer sits over a Limits column, it moves by the same number of pixels as
			// the rows, so it stays on the row it was over.
			if (num5 > topPrice)
			{
				lock (limitColumnRanges)
				{
					foreach (Pair<int, int> item in limitColumnRanges)
					{
						if (lastMouseArgs.X > item.First && lastMouseArgs.X < item.Second)
						{
							Cursor.Position = new System.Drawing.Point(Cursor.Position.X, Cursor.Position.Y + num4);
							break;
						}
					}
				}
				SetScrollOffset(GetScrollOffset() + num4);
			}
			else if (num5 < topPrice)
			{
				lock (limitColumnRanges)
				{
					foreach (Pair<int, int> item2 in limitColumnRanges)
					{
						if (lastMouseArgs.X > item2.First && lastMouseArgs.X < item2.Second)
						{
							Cursor.Position = new System.Drawing.Point(Cursor.Position.X, Cursor.Position.Y - num4);
							break;
						}
					}
				}
				SetScrollOffset(GetScrollOffset() - num4);
			}
		}
		catch (Exception ex)
		{
			this.LogError(string.Empty, ex);
		}
	}

	public void RecalculateVisibleRows()
	{
		visibleRowCount = Height / Settings.RowHeight;
	}

	/// <summary>
	/// Puts the best bid in the middle row; it does nothing while the best bid price is 0.
	/// </summary>
	public void CenterOnBestBid()
	{
		if (GetBestBid() != null && GetBestBid().price != 0)
		{
			visibleRowCount = Height / Settings.RowHeight;
			topPrice = GetBestBid().price + visibleRowCount / 2;
		}
	}

	/// <summary>
	/// A 0 argument reuses the previous center, so a caller without a price keeps the last
	/// position. For example, center 1000 with 25 rows gives topPrice 1012.
	/// </summary>
	public void SetCenterPrice(decimal e)
	{
		if (e == 0m)
		{
			e = lastCenterPrice;
		}
		lastCenterPrice = e;
		if (!(e == 0m))
		{
			visibleRowCount = Height / Settings.RowHeight;
			topPrice = e + visibleRowCount / 2;
		}
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		try
		{
			Candle candle = Host.GetCurrentCandle();
			// Candle prices are in ticks; multiplying by TickSize gives the price units that
			// columns compare with levelPrice.
			SetHighPrice(candle.High * TickSize);
			SetLowPrice(candle.Low * TickSize);
			bool on = false;
			try
			{
				// Each list is copied under its own lock, so the drawing below works on stable
				// copies and no lock is held while columns draw.
				List<OBVENOMarketDepthEventArgs> obj = askBook;
				Monitor.Enter(obj, ref on);
				askBookSnapshot = askBook.GetRange(0, askBook.Count);
			}
			finally
			{
				if (on)
				{
					Monitor.Exit(askBook);
				}
			}
			bool on2 = false;
			try
			{
				List<OBVENOMarketDepthEventArgs> obj2 = bidBook;
				Monitor.Enter(obj2, ref on2);
				bidBookSnapshot = bidBook.GetRange(0, bidBook.Count);
			}
			finally
			{
				if (on2)
				{
					Monitor.Exit(bidBook);
				}
			}
			bool lockTaken = false;
			try
			{
				List<OBVENOMarketDepthEventArgs> obj3 = askLevels;
				Monitor.Enter(obj3, ref lockTaken);
				askSnapshot = askLevels.GetRange(0, askLevels.Count);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(askLevels);
				}
			}
			bool lockTaken2 = false;
			try
			{
				List<OBVENOMarketDepthEventArgs> obj4 = bidLevels;
				Monitor.Enter(obj4, ref lockTaken2);
				bidSnapshot = bidLevels.GetRange(0, bidLevels.Count);
			}
			finally
			{
				if (lockTaken2)
				{
					Monitor.Exit(bidLevels);
				}
			}
			Graphics graphics = e.Graphics;
			Rectangle rectangle = new Rectangle(0, 0, Width, Height);
			SolidBrush solidBrush = new SolidBrush(Settings.BackColor);
			graphics.FillRectangle(solidBrush, rectangle);
			Pen pen = new Pen(solidBrush);
			// Two extra rows cover the partly visible rows at the top and bottom when scrollOffset
			// is not zero.
			for (int i = 0; i < visibleRowCount + 2; i++)
			{
				decimal levelPrice = (topPrice - i) * TickSize;
				int num = i * Settings.RowHeight + 1 + GetScrollOffset();
				int num2 = 1;
				levelOrders = new List<Order>();
				visibleOrders = new List<Order>();
				// levelOrders come from activeOrders and visibleOrders from allOrders. Limit
				// orders match on Price, other types match on TriggerPrice, and only the current
				// Portfolio counts.
				levelOrders.AddRange(activeOrders.Where(order => order.Type == OrderTypes.Limit && order.Price == levelPrice && order.Portfolio == Portfolio));
				levelOrders.AddRange(activeOrders.Where(order => order.Type != OrderTypes.Limit && order.TriggerPrice == levelPrice && order.Portfolio == Portfolio));
				visibleOrders.AddRange(allOrders.Where(order => order.Type == OrderTypes.Limit && order.Price == levelPrice && order.Portfolio == Portfolio));
				visibleOrders.AddRange(allOrders.Where(order => order.Type != OrderTypes.Limit && order.TriggerPrice == levelPrice && order.Portfolio == Portfolio));
				List<VolumeTracker> list = new List<VolumeTracker>();
				List<VolumeTracker> list2 = new List<VolumeTracker>();
				if (levelOrders.Count != 0)
				{
					// Buy trackers are collected only when the row has active orders; sell
					// trackers are collected for every row.
					list = volumeTrackers.Where(tracker => tracker.Order.Price == levelPrice && tracker.Order.Direction == OrderDirections.Buy && tracker.Order.Portfolio == Portfolio).ToList();
				}
				list2 = volumeTrackers.Where(tracker => tracker.Order.Price == levelPrice && tracker.Order.Direction == OrderDirections.Sell && tracker.Order.Portfolio == Portfolio).ToList();
				topBuyPrice = 0m;
				topSellPrice = 0m;
				foreach (VolumeTracker item in list2)
				{
					// Keeps the smallest MinimumVolume; the == 0 test takes the first tracker,
					// since 0 means nothing has been found yet.
					if (item.MinimumVolume <= topSellPrice || topSellPrice == 0m)
					{
						topSellPrice = item.MinimumVolume;
					}
				}
				foreach (VolumeTracker item2 in list)
				{
					if (item2.MinimumVolume <= topBuyPrice || topBuyPrice == 0m)
					{
						topBuyPrice = item2.MinimumVolume;
					}
				}
				// Columns are laid out left to right starting at x = 1, each shifted by the sum of
				// the widths before it.
				foreach (IColumn column in Columns)
				{
					column.Draw(graphics, levelPrice, num2, num);
					num2 += column.Width;
				}
			}
			// Headers are drawn after all rows, so they cover whatever the top row drew there.
			int num3 = 1;
			foreach (IColumn column in Columns)
			{
				column.DrawHeader(graphics, num3, 0);
				num3 += column.Width;
			}
			graphics.DrawLine(pen, 1, Settings.RowHeight - 1, num3, Settings.RowHeight - 1);
			// The x ranges of Limits columns are collected while the buttons are drawn, then
			// swapped into limitColumnRanges under its lock for OnTimerTick.
			List<Pair<int, int>> list3 = new List<Pair<int, int>>();
			num3 = 1;
			foreach (IColumn column2 in Columns)
			{
				column2.DrawButton(graphics, num3, Height - Settings.RowHeight, Settings.RowHeight);
				if (column2 is Limits)
				{
					list3.Add(new Pair<int, int>(num3, num3 + column2.Width));
				}
				num3 += column2.Width;
			}
			graphics.DrawLine(pen, 1, Height - Settings.RowHeight, num3, Height - Settings.RowHeight);
			bool kf = false;
			try
			{
				List<Pair<int, int>> obj5 = limitColumnRanges;
				Monitor.Enter(obj5, ref kf);
				limitColumnRanges.Clear();
				limitColumnRanges.AddRange(list3);
			}
			finally
			{
				if (kf)
				{
					Monitor.Exit(limitColumnRanges);
				}
			}
		}
		catch (Exception ex)
		{
			this.LogError(string.Empty, ex);
		}
	}

	private void ApplySettings()
	{
		RecalculateVisibleRows();
		foreach (IColumn column in Columns)
		{
			column.SettingsChanged();
		}
	}

	private void HandleMouseClick(object sender, MouseEventArgs e)
	{
		if (IsLocked())
		{
			return;
		}
		foreach (IColumn column in Columns)
		{
			column.MouseClick(e);
		}
		Focus();
	}

	/// <summary>
	/// Takes key presses but changes nothing.
	/// </summary>
	private void HandleKeyPress(object sender, KeyPressEventArgs e)
	{
		IsLocked();
	}

	private void HandleMouseMove(object sender, MouseEventArgs e)
	{
		if (IsLocked())
		{
			return;
		}
		lastMouseArgs = e;
		foreach (IColumn column in Columns)
		{
			column.MouseMove(e);
		}
	}

	/// <summary>
	/// Moves one tick per wheel event, whatever the size of Delta; scrollOffset stays the same.
	/// </summary>
	public void HandleMouseWheel(object sender, MouseEventArgs e)
	{
		if (!IsLocked())
		{
			if (e.Delta > 0)
			{
				topPrice += 1m;
			}
			if (e.Delta < 0)
			{
				topPrice -= 1m;
			}
		}
	}

	public void ClearAllTrades()
	{
		foreach (BuySellColumn item in Columns.OfType<BuySellColumn>())
		{
			item.ClearTrades();
		}
	}

	public void ClearInformational()
	{
		foreach (InformationalColumn item in Columns.OfType<InformationalColumn>())
		{
			item.Clear();
		}
	}

	public void ClearBuyTrades()
	{
		foreach (BuySellColumn item in Columns.OfType<BuySellColumn>().Where(column => column.IsBuy))
		{
			item.ClearTrades();
		}
	}

	public void ClearSellTrades()
	{
		foreach (BuySellColumn item in Columns.OfType<BuySellColumn>().Where(column => !column.IsBuy))
		{
			item.ClearTrades();
		}
	}

	public void ClearDomChanges()
	{
		foreach (DomChanges item in Columns.OfType<DomChanges>())
		{
			item.ClearValues();
		}
	}

	/// <summary>
	/// Marks that best levels arrive directly, which stops UpdateMarketDepthLevels from copying
	/// them from the host.
	/// </summary>
	public void ProcessMarketDepth(OBVENOMarketDepthEventArgs e)
	{
		bestLevelsReceived = true;
		UpdateBestLevel(e);
	}

	private void UpdateBestLevel(OBVENOMarketDepthEventArgs e)
	{
		if (e.type == MarketDataType.Bid)
		{
			SetBestBid(e);
		}
		if (e.type == MarketDataType.Ask)
		{
			SetBestAsk(e);
		}
		// Exceptions thrown by columns are swallowed, so one failing column does not stop the
		// best-level update.
		try
		{
			foreach (IColumn column in Columns)
			{
				column.BestBidAskUpdates(e);
			}
		}
		catch
		{
		}
	}

	public int GetTotalBidVolume()
	{
		return totalBidVolume;
	}

	public void SetTotalBidVolume(int e)
	{
		totalBidVolume = e;
	}

	public int GetTotalAskVolume()
	{
		return totalAskVolume;
	}

	public void SetTotalAskVolume(int e)
	{
		totalAskVolume = e;
	}

	/// <summary>
	/// Merges a batch of depth updates into the per-side lists, updates order trackers and totals,
	/// then notifies columns. An empty batch is ignored.
	/// </summary>
	public void UpdateMarketDepthLevels(IEnumerable<OBVENOMarketDepthEventArgs> e)
	{
		try
		{
			if (!e.Any())
			{
				return;
			}
			// The first batch after Initialize or ClearBestLevels centers the ladder on the
			// highest price in the batch.
			if (!initialCenterDone)
			{
				try
				{
					int num = e.Max(level => level.price);
					initialCenterDone = true;
					SetCenterPrice(num);
				}
				catch
				{
				}
			}
			// If no best bid price is known yet, the highest price in the batch stands in for it;
			// otherwise, if the best ask is still unknown, the lowest price stands in for that.
			if ((!bestLevelsReceived && GetBestBid() == null) || GetBestBid().price == 0)
			{
				int maxPrice = e.Max(level => level.price);
				OBVENOMarketDepthEventArgs topLevel = e.First(level => level.price == maxPrice);
				SetBestBid(topLevel);
			}
			else if (GetBestAsk() == null || GetBestAsk().price == 0)
			{
				int num2 = e.Min(level => level.price);
				OBVENOMarketDepthEventArgs e2 = e.First(level => level.price == num2);
				SetBestAsk(e2);
			}
			bool on = false;
			try
			{
				// Locks askLevels and then bidLevels, the same two lists whose per-side locks
				// OnPaint takes while copying; the book and tracker locks are taken inside these.
				List<OBVENOMarketDepthEventArgs> obj = askLevels;
				Monitor.Enter(obj, ref on);
				bool bidsLocked = false;
				try
				{
					List<OBVENOMarketDepthEventArgs> obj2 = bidLevels;
					Monitor.Enter(obj2, ref bidsLocked);
					foreach (OBVENOMarketDepthEventArgs item in e)
					{
						// By default a level goes to the ask lists; a Bid level switches to the
						// bid lists and makes askLevels the opposite side to clear.
						List<OBVENOMarketDepthEventArgs> list = askBook;
						List<OBVENOMarketDepthEventArgs> existing = askLevels;
						List<OBVENOMarketDepthEventArgs> removable = bidLevels;
						if (item.type == MarketDataType.Bid)
						{
							existing = bidLevels;
							list = bidBook;
							removable = askLevels;
							lock (volumeTrackers)
							{
								// Trackers match on order price in price units, so the tick-based
								// level price is multiplied by Security.TickSize.
								VolumeTracker buyTracker = volumeTrackers.FirstOrDefault(tracker => tracker.Order.Price == (decimal)item.price * Security.TickSize && tracker.Order.Direction == OrderDirections.Buy);
								if (buyTracker != null && item.Volume != 0)
								{
									buyTracker.Update(item);
								}
							}
						}
						else
						{
							lock (volumeTrackers)
							{
								VolumeTracker sellTracker = volumeTrackers.FirstOrDefault(tracker => tracker.Order.Price == (decimal)item.price * Security.TickSize && tracker.Order.Direction == OrderDirections.Sell);
								if (sellTracker != null && item.Volume != 0)
								{
									sellTracker.Update(item);
								}
							}
						}
						bool locked2 = false;
						try
						{
							List<OBVENOMarketDepthEventArgs> obj5 = list;
							Monitor.Enter(obj5, ref locked2);
							// The book lists keep the last nonzero volume for a price, since
							// zero-volume updates are skipped here.
							if (item.Volume != 0)
							{
								OBVENOMarketDepthEventArgs bookLevel = list.FirstOrDefault(level => level.price == item.price);
								if (bookLevel == null)
								{
									list.Add(item);
								}
								else
								{
									list[list.IndexOf(bookLevel)] = item;
								}
							}
						}
						finally
						{
							if (locked2)
							{
								Monitor.Exit(list);
							}
						}
						OBVENOMarketDepthEventArgs existingLevel = existing.FirstOrDefault(level => level.price == item.price);
						if (existingLevel == null)
						{
							existing.Add(item);
						}
						else
						{
							// Replaced, not overwritten: the columns (DomChanges) keep the earlier level to compare with.
							existing[existing.IndexOf(existingLevel)] = item;
						}
						// Drops levels whose volume fell to zero, including the one just stored.
						existing.RemoveAll(level => level.Volume == 0);
						if (item.Volume != 0)
						{
							// A nonzero level at a price removes that price from the other side,
							// so one price never shows on both sides.
							removable.RemoveAll(level => level.price == item.price);
						}
					}
					if (CollectionChecks.HasItems(askLevels))
					{
						maxBidVolume = askLevels.Max(level => level.Volume);
					}
					if (CollectionChecks.HasItems(bidLevels))
					{
						maxAskVolume = bidLevels.Max(level => level.Volume);
					}
					// Totals are taken while both locks are held, so they match the lists at that
					// moment.
					SetTotalBidVolume(bidLevels.Sum(level => level.Volume));
					SetTotalAskVolume(askLevels.Sum(level => level.Volume));
				}
				finally
				{
					if (bidsLocked)
					{
						Monitor.Exit(bidLevels);
					}
				}
			}
			finally
			{
				if (on)
				{
					Monitor.Exit(askLevels);
				}
			}
			foreach (IColumn column in Columns)
			{
				column.MarketDepthChanged(e);
			}
			// Without a direct best-level feed, the best levels follow the host's values and
			// columns are told whenever price or volume differ.
			if (!bestLevelsReceived && GetBestAsk() != null && (GetBestAsk().price != Host.GetBestAsk().price || GetBestAsk().Volume != Host.GetBestAsk().Volume))
			{
				SetBestAsk(Host.GetBestAsk());
				UpdateBestLevel(GetBestAsk());
			}
			if (!bestLevelsReceived && GetBestBid() != null && (GetBestBid().price != Host.GetBestBid().price || GetBestBid().Volume != Host.GetBestBid().Volume))
			{
				SetBestBid(Host.GetBestBid());
				UpdateBestLevel(GetBestBid());
			}
		}
		catch (Exception ex)
		{
			this.LogError(string.Empty, ex);
		}
	}

	/// <summary>
	/// lastTick ends up as the last tick in the list; the whole list goes to each column, and
	/// column exceptions are swallowed.
	/// </summary>
	public void ProcessTicks(List<Tick> e)
	{
		foreach (Tick item in e)
		{
			lastTick = item;
		}
		try
		{
			foreach (IColumn column in Columns)
			{
				column.NewTrades(e);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Replaces the list rather than changing it, so code still using the old list sees no change;
	/// the lock is on that old instance.
	/// </summary>
	public void UpdateAllOrders(List<Order> e)
	{
		List<Order> previousOrders = allOrders;
		bool lockTaken = false;
		try
		{
			lockTaken = false;
			Monitor.Enter(previousOrders, ref lockTaken);
			allOrders = e.ToList();
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(previousOrders);
			}
		}
	}

	/// <summary>
	/// Only orders in the Done or Failed state are removed; for any other state the call does
	/// nothing. Their volume trackers go with them.
	/// </summary>
	public void RemoveOrder(Order e)
	{
		if (e.State != OrderStates.Done && e.State != OrderStates.Failed)
		{
			return;
		}
		List<Order> orders = activeOrders;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(orders, ref lockTaken);
			if (activeOrders.Contains(e))
			{
				activeOrders.Remove(e);
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(orders);
			}
		}
		List<VolumeTracker> trackers = volumeTrackers;
		bool lockTaken2 = false;
		try
		{
			Monitor.Enter(trackers, ref lockTaken2);
			volumeTrackers.RemoveAll(tracker => tracker.Order == e);
		}
		finally
		{
			if (lockTaken2)
			{
				Monitor.Exit(trackers);
			}
		}
	}

	/// <summary>
	/// Keeps only orders for this control's instrument, starts a volume tracker for each new limit
	/// order, and drops trackers whose order is gone.
	/// </summary>
	public void RefreshOrders(List<Order> e)
	{
		if (Security == null)
		{
			return;
		}
		this.LogInfo(ResourceStrings.LookupString(-1879494408));
		List<Order> snapshot;
		List<Order> previousOrders = activeOrders;
		bool lockTaken = false;
		try
		{
			// Locks the old list instance and the incoming list while copying, then takes a
			// snapshot so the loops below run without the orders lock.
			Monitor.Enter(previousOrders, ref lockTaken);
			bool lockTaken2 = false;
			try
			{
				Monitor.Enter(e, ref lockTaken2);
				activeOrders = e.GetRange(0, e.Count).Where(order => order.Security.Instrument == Security.Instrument).ToList();
			}
			finally
			{
				if (lockTaken2)
				{
					Monitor.Exit(e);
				}
			}
			snapshot = activeOrders.GetRange(0, activeOrders.Count);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(previousOrders);
			}
		}
		foreach (Order order in snapshot.Where(item => item.Type == OrderTypes.Limit))
		{
			bool exists;
			lock (volumeTrackers)
			{
				exists = volumeTrackers.Any(tracker => tracker.Order == order);
			}
			if (!exists)
			{
				VolumeTracker newTracker = new VolumeTracker
				{
					Order = order
				};
				lock (volumeTrackers)
				{
					volumeTrackers.Add(newTracker);
				}
				// A new tracker is primed from the current depth at its order's price, buy orders
				// from bidLevels and sell orders from askLevels.
				if (order.Direction == OrderDirections.Buy)
				{
					lock (bidLevels)
					{
						OBVENOMarketDepthEventArgs bidLevel = bidLevels.FirstOrDefault(level => (decimal)level.price * Security.TickSize == order.Price);
						if (bidLevel != null)
						{
							newTracker.Update(bidLevel);
						}
					}
				}
				else
				{
					lock (askLevels)
					{
						OBVENOMarketDepthEventArgs askLevel = askLevels.FirstOrDefault(level => (decimal)level.price * Security.TickSize == order.Price);
						if (askLevel != null)
						{
							newTracker.Update(askLevel);
						}
					}
				}
			}
		}
		lock (volumeTrackers)
		{
			// Keeps only trackers whose order is still in the snapshot; comparison is by
			// reference.
			List<VolumeTracker> kept = volumeTrackers.Where(tracker => snapshot.FirstOrDefault(order => order == tracker.Order) != null).ToList();
			volumeTrackers = kept.GetRange(0, kept.Count);
		}
		// Finished orders leave the ladder with their trackers.
		snapshot.ForEach(RemoveOrder);
		this.LogInfo(ResourceStrings.LookupString(-1879494435));
	}

	public void SetPosition(Position e)
	{
		Position = e;
	}

	/// <summary>
	/// g selects fractional price text and i is the format string; depth levels and the last tick
	/// are cleared, and o becomes the center price.
	/// </summary>
	public void Initialize(Security e, bool g, string i, decimal o)
	{
		useFractionalPrices = g;
		priceFormat = i;
		initialCenterDone = false;
		Security = e;
		bool lockTaken = false;
		List<OBVENOMarketDepthEventArgs> obj = null;
		try
		{
			Monitor.Enter(obj = askLevels, ref lockTaken);
			askLevels.Clear();
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(obj);
			}
		}
		bool lockTaken2 = false;
		List<OBVENOMarketDepthEventArgs> obj2 = null;
		try
		{
			Monitor.Enter(obj2 = bidLevels, ref lockTaken2);
			bidLevels.Clear();
		}
		finally
		{
			if (lockTaken2)
			{
				Monitor.Exit(obj2);
			}
		}
		lastTick = new Tick
		{
			Print = new MarketData()
		};
		SetCenterPrice(o);
	}

	public void SetPortfolio(Portfolio e)
	{
		Portfolio = e;
	}

	/// <summary>
	/// Adds to the delegate that CancelOrder invokes, using the same lock-free retry loop as the
	/// width handler.
	/// </summary>
	public void AddOrderSubmittedHandler(Action<Order> e)
	{
		Action<Order> action = cancelOrderHandler;
		Action<Order> action2;
		do
		{
			action2 = action;
			Action<Order> value = (Action<Order>)Delegate.Combine(action2, e);
			action = Interlocked.CompareExchange(ref cancelOrderHandler, value, action2);
		}
		while (action != action2);
	}

	public void RemoveOrderSubmittedHandler(Action<Order> e)
	{
		Action<Order> action = cancelOrderHandler;
		Action<Order> action2;
		do
		{
			action2 = action;
			Action<Order> value = (Action<Order>)Delegate.Remove(action2, e);
			action = Interlocked.CompareExchange(ref cancelOrderHandler, value, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Adds to the delegate that both PlaceOrder overloads invoke.
	/// </summary>
	public void AddOrderRequestedHandler(Action<OrderDirections, OrderTypes, decimal, Security, int?> e)
	{
		Action<OrderDirections, OrderTypes, decimal, Security, int?> action = placeOrderHandler;
		Action<OrderDirections, OrderTypes, decimal, Security, int?> action2;
		do
		{
			action2 = action;
			Action<OrderDirections, OrderTypes, decimal, Security, int?> value = (Action<OrderDirections, OrderTypes, decimal, Security, int?>)Delegate.Combine(action2, e);
			action = Interlocked.CompareExchange(ref placeOrderHandler, value, action2);
		}
		while (action != action2);
	}

	public void RemoveOrderRequestedHandler(Action<OrderDirections, OrderTypes, decimal, Security, int?> e)
	{
		Action<OrderDirections, OrderTypes, decimal, Security, int?> action = placeOrderHandler;
		Action<OrderDirections, OrderTypes, decimal, Security, int?> action2;
		do
		{
			action2 = action;
			Action<OrderDirections, OrderTypes, decimal, Security, int?> value = (Action<OrderDirections, OrderTypes, decimal, Security, int?>)Delegate.Remove(action2, e);
			action = Interlocked.CompareExchange(ref placeOrderHandler, value, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Adds to the delegate that ModifyOrder invokes.
	/// </summary>
	public void AddPriceChangeHandler(Action<Order, decimal> e)
	{
		Action<Order, decimal> action = modifyOrderHandler;
		Action<Order, decimal> action2;
		do
		{
			action2 = action;
			Action<Order, decimal> value = (Action<Order, decimal>)Delegate.Combine(action2, e);
			action = Interlocked.CompareExchange(ref modifyOrderHandler, value, action2);
		}
		while (action != action2);
	}

	public void RemovePriceChangeHandler(Action<Order, decimal> e)
	{
		Action<Order, decimal> action = modifyOrderHandler;
		Action<Order, decimal> action2;
		do
		{
			action2 = action;
			Action<Order, decimal> value = (Action<Order, decimal>)Delegate.Remove(action2, e);
			action = Interlocked.CompareExchange(ref modifyOrderHandler, value, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// A single order gets its own summary as the question, several get a general question; one
	/// answer covers the whole list.
	/// </summary>
	public void ConfirmCancelOrders(List<Order> e)
	{
		if (e.Count == 1)
		{
			if (!ConfirmAction(OrderTextExtensions.GetOrderSummary(e.First())))
			{
				return;
			}
		}
		else if (!ConfirmAction(Resources.CancelSelectedOrdersQuestion()))
		{
			return;
		}
		foreach (Order item in e)
		{
			CancelOrder(item);
		}
	}

	public void ConfirmModifyOrders(List<Order> e, decimal g)
	{
		if (e.Count == 1)
		{
			if (!ConfirmAction(OrderTextExtensions.FormatPrice(e.First(), g)))
			{
				return;
			}
		}
		else if (!ConfirmAction(string.Format(Resources.ModifyOrdersQuestion(), g)))
		{
			return;
		}
		foreach (Order item in e)
		{
			ModifyOrder(item, g);
		}
	}

	/// <summary>
	/// Returns false after a notice when trading is disabled, returns true with no dialog in
	/// one-click mode, and otherwise asks a Yes/No question.
	/// </summary>
	private bool ConfirmAction(string e)
	{
		if (TradingDisabled)
		{
			MessageBox.Show(Host, Resources.TradingDisabledMessage(), Resources.TradingDisabledMessage(), MessageBoxButton.OK, MessageBoxImage.Hand);
			return false;
		}
		if (Settings.OneClickMode)
		{
			return true;
		}
		MessageBoxResult messageBoxResult = MessageBox.Show(Host, e, Resources.ConfirmationTitle(), MessageBoxButton.YesNo, MessageBoxImage.Question);
		return messageBoxResult == MessageBoxResult.Yes;
	}

	/// <summary>
	/// Cancels resting orders on both sides, then sends a market order against the position. For
	/// example, +3 sends a sell of 3; the price passed is 0.
	/// </summary>
	public void ConfirmFlattenPosition()
	{
		if (!ConfirmAction(Resources.FlattenPositionQuestion()))
		{
			return;
		}
		CancelBuyOrders();
		CancelSellOrders();
		if (Position.Volume != 0)
		{
			PlaceOrder((Position.Volume > 0) ? OrderDirections.Sell : OrderDirections.Buy, OrderTypes.Market, 0m, Math.Abs(Position.Volume));
		}
	}

	public void ConfirmCancelSellOrders()
	{
		if (!ConfirmAction(Resources.CancelSellOrdersQuestion()))
		{
			return;
		}
		CancelSellOrders();
	}

	public void ConfirmCancelBuyOrders()
	{
		if (!ConfirmAction(Resources.CancelBuyOrdersQuestion()))
		{
			return;
		}
		CancelBuyOrders();
	}

	public void ConfirmCancelAllOrders()
	{
		if (!ConfirmAction(Resources.CancelAllOrdersQuestion()))
		{
			return;
		}
		CancelSellOrders();
		CancelBuyOrders();
	}

	/// <summary>
	/// Doubles the size to go from the position to its opposite. For example, +3 sends a market
	/// sell of 6; nothing is sent when flat.
	/// </summary>
	public void ConfirmReversePosition()
	{
		if (Position.Volume != 0 && ConfirmAction(Resources.ReversePositionQuestion()))
		{
			PlaceOrder((Position.Volume > 0) ? OrderDirections.Sell : OrderDirections.Buy, OrderTypes.Market, 0m, Math.Abs(Position.Volume) * 2);
		}
	}

	/// <summary>
	/// Copies the matching orders under the lock and cancels outside it, so handlers can change
	/// activeOrders without meeting a held lock.
	/// </summary>
	private void CancelBuyOrders()
	{
		List<Order> orders = activeOrders;
		bool lockTaken = false;
		List<Order> list;
		try
		{
			Monitor.Enter(orders, ref lockTaken);
			list = activeOrders.Where(order => order.Direction == OrderDirections.Buy && order.Portfolio == Portfolio).ToList();
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(orders);
			}
		}
		foreach (Order item in list)
		{
			CancelOrder(item);
		}
	}

	private void CancelSellOrders()
	{
		List<Order> orders = activeOrders;
		bool lockTaken = false;
		List<Order> list;
		try
		{
			Monitor.Enter(orders, ref lockTaken);
			list = activeOrders.Where(order => order.Direction == OrderDirections.Sell && order.Portfolio == Portfolio).ToList();
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(orders);
			}
		}
		foreach (Order item in list)
		{
			CancelOrder(item);
		}
	}

	public void ConfirmPlaceOrder(OrderDirections e, OrderTypes g, decimal i)
	{
		if (ConfirmAction(OrderTextExtensions.GetOrderDescription(e, g, i)))
		{
			PlaceOrder(e, g, i);
		}
	}

	public void CancelOrder(Order e)
	{
		this.LogInfo(ResourceStrings.LookupString(-1879494474), e);
		cancelOrderHandler.SafeInvoke(e);
	}

	public void PlaceOrder(OrderDirections e, OrderTypes g, decimal i)
	{
		placeOrderHandler.SafeInvoke(e, g, i, Security, null);
	}

	public void PlaceOrder(OrderDirections e, OrderTypes g, decimal i, int o)
	{
		placeOrderHandler.SafeInvoke(e, g, i, Security, o);
	}

	public void ModifyOrder(Order e, decimal g)
	{
		modifyOrderHandler.SafeInvoke(e, g);
	}

	/// <summary>
	/// Edges count as inside, and zero-sized rectangles never match. For example, for the rectangle
	/// (10,10,5,5), the point (15,15) is inside.
	/// </summary>
	public bool IsMouseInRectangle(Rectangle e, MouseEventArgs g)
	{
		if (g == null)
		{
			return false;
		}
		if (e.Width == 0 || e.Height == 0)
		{
			return false;
		}
		if (g.X >= e.X)
		{
			if (g.Y >= e.Y && g.X <= e.X + e.Width && g.Y <= e.Y + e.Height)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// i is the weight of the first color and is clamped to 0..1. For example, i = 0.25 with red
	/// 200 and 100 gives 50 + 75 = 125. The result is fully opaque.
	/// </summary>
	public Color BlendColors(Color e, Color g, double i)
	{
		double num = i;
		if (num > 1.0)
		{
			num = 1.0;
		}
		if (num < 0.0)
		{
			num = 0.0;
		}
		byte b = Convert.ToByte((double)(int)e.R * num + (double)(int)g.R * (1.0 - num));
		byte b2 = Convert.ToByte((double)(int)e.G * num + (double)(int)g.G * (1.0 - num));
		byte b3 = Convert.ToByte((double)(int)e.B * num + (double)(int)g.B * (1.0 - num));
		return Color.FromArgb(Math.Min(b, byte.MaxValue), Math.Min(b2, byte.MaxValue), Math.Min(b3, byte.MaxValue));
	}

	/// <summary>
	/// In fractional mode the part after the whole number is scaled by 320 and truncated. For
	/// example, 101.5 gives 101 and 160, joined and formatted with resource strings.
	/// </summary>
	public string FormatPrice(decimal e)
	{
		if (!useFractionalPrices)
		{
			return string.Format(priceFormat, e);
		}
		decimal d = Math.Truncate(e);
		decimal num = Math.Truncate((e - d) * 320m);
		string text = Math.Truncate(e).ToString(CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879445699) + num.ToString(ResourceStrings.LookupString(-1879445723), CultureInfo.InvariantCulture);
		return text;
	}

	/// <summary>
	/// Drops the remainder of a division by TickSize, then rounds to the host's digits. For
	/// example, with tick 0.25, 10.6 becomes 10.5.
	/// </summary>
	public decimal RoundToTick(decimal e)
	{
		decimal num = e % TickSize;
		return Math.Round(e - num, Host.GetDigits());
	}

	/// <summary>
	/// g chooses the ask snapshot; the lookup converts level prices from ticks to price units
	/// before comparing.
	/// </summary>
	public OBVENOMarketDepthEventArgs FindSnapshotLevel(decimal e, bool g)
	{
		if (g)
		{
			return askSnapshot.FirstOrDefault(level => (decimal)level.price * TickSize == e);
		}
		return bidSnapshot.FirstOrDefault(level => (decimal)level.price * TickSize == e);
	}

	/// <summary>
	/// Book levels are returned only on their own side of the spread: null for ask prices below the
	/// best ask or bid prices above the best bid.
	/// </summary>
	public OBVENOMarketDepthEventArgs FindBookLevel(decimal e, bool g)
	{
		if (g)
		{
			if (e < (decimal)GetBestAsk().price * TickSize)
			{
				return null;
			}
			return askBookSnapshot.FirstOrDefault(level => (decimal)level.price * TickSize == e);
		}
		if (e > (decimal)GetBestBid().price * TickSize)
		{
			return null;
		}
		return bidBookSnapshot.FirstOrDefault(level => (decimal)level.price * TickSize == e);
	}

	public decimal GetHighPrice()
	{
		return highPrice;
	}

	private void SetHighPrice(decimal e)
	{
		highPrice = e;
	}

	public decimal GetLowPrice()
	{
		return lowPrice;
	}

	private void SetLowPrice(decimal e)
	{
		lowPrice = e;
	}

	/// <summary>
	/// Height leaves out a visible header panel, while RealHeight keeps the full window height. A
	/// minimized window uses its restore bounds.
	/// </summary>
	public DomTemplate CreateTemplate()
	{
		double num = 0.0;
		if (Host.HeaderPanel.Visibility == Visibility.Visible)
		{
			num = Host.HeaderPanel.Height;
		}
		double num2 = Host.Width;
		double num3 = Host.Height;
		if (Host.WindowState == WindowState.Minimized)
		{
			Rect restoreBounds = Host.RestoreBounds;
			num2 = restoreBounds.Width;
			num3 = Host.RestoreBounds.Height;
		}
		return new DomTemplate
		{
			Columns = Columns.ToList(),
			CommonSettings = Settings,
			Canvas = Host.domCanvas.SaveSettings(),
			Width = num2,
			Height = num3 - num,
			RealHeight = num3
		};
	}

	/// <summary>
	/// Columns are initialized against this control before they replace the old set. The window
	/// height is set before the canvas loads and again afterward from RealHeight when one is
	/// stored.
	/// </summary>
	public void ApplyTemplate(DomTemplate e)
	{
		try
		{
			// Clearing MinWidth lets the template shrink the window below its old minimum.
			Host.GetWindow().MinWidth = 0.0;
			double num = 0.0;
			if (Host.HeaderPanel.Visibility == Visibility.Visible)
			{
				num = Host.HeaderPanel.Height;
			}
			if (e.Columns == null || e.CommonSettings == null)
			{
				return;
			}
			Columns.Clear();
			foreach (IColumn column in e.Columns)
			{
				column.Init(this);
				column.SettingsChanged();
			}
			Columns.AddRange(e.Columns);
			Settings = e.CommonSettings;
			if (e.Width != 0.0)
			{
				Host.Width = e.Width;
			}
			if (e.Height != 0.0)
			{
				Host.Height = e.Height + num;
			}
			// A template with no canvas elements makes the host load its own default layout
			// instead.
			if (e.Canvas.Elements.Count == 0)
			{
				Host.LoadTemplate(false, false);
			}
			else
			{
				Host.domCanvas.LoadSettings(e.Canvas);
			}
			if (e.RealHeight != 0.0)
			{
				Host.Height = e.RealHeight;
			}
			else if (e.Height != 0.0)
			{
				Host.Height = e.Height + num;
			}
			RaiseWidthChanged(e: false);
		}
		catch (Exception ex)
		{
			this.LogError(ResourceStrings.LookupString(-1879494505), ex);
		}
	}

	public LoggingLevel LoggingLevel
	{
		get
		{
			LoggingLevel result = loggingLevel;
			return result;
		}
		set
		{
			loggingLevel = value;
		}
	}

	public override string ToString()
	{
		return ResourceStrings.LookupString(-1879494518);
	}
}
