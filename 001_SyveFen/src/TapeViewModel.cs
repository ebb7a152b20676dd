/*
 * Keeps a scrolling trade tape for one instrument. Each aggregated trade becomes one or more
 * display rows, colored by direction and by whether it traded outside the prior quote, and
 * optionally highlighted and alerted by up to four alert filters. LoadTrades, RebuildItems,
 * AddTrades and ReplaceTrade all go through AddPrint under one shared lock. AddPrint reads
 * lastBigTrade to carry the price-run count and open-interest delta forward, so trades must arrive
 * in time order. A rolling window of buy and sell snapshots feeds TotalBuys, TotalSells and
 * BuySellPower, and while Freeze is set incoming batches are parked until ToggleFreeze replays
 * them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen.Alerts;
using SyveFen.NewTape;
using ChartWindows;
using Alert = SyveFen.Alerts.Alert;

internal sealed class TapeViewModel : INotifyPropertyChanged
{
  /// <summary>
  /// Previous trade seen by AddPrint, used for the run count and previous open interest. It is set
  /// at the end of every AddPrint call that gets past the disabled-market and empty-time checks,
  /// including trades the smart filter hides.
  /// </summary>
  private BigTrade lastBigTrade;
  /// <summary>
  /// Title given to every alert this tape raises.
  /// </summary>
  public string AlertTitle = string.Empty;
  /// <summary>
  /// Buy snapshots inside the BuySellInterval window; their CumulativeVolume sum is TotalBuys.
  /// </summary>
  private readonly List<BigTradeSnapshot> fVolumesBuysCounters = new List<BigTradeSnapshot>();
  /// <summary>
  /// Rows shown on the tape, newest at index 0, because live rows are inserted at the front.
  /// </summary>
  private readonly ObservableCollection<BigTradeViewModel> fItems = new ObservableCollection<BigTradeViewModel>();
  /// <summary>
  /// Monitor locks are reentrant, so AddPrint locking again inside AddTrades or ReplaceTrade, and
  /// ToggleFreeze calling AddTrades, do not deadlock.
  /// </summary>
  private readonly object fLock = new object();
  /// <summary>
  /// Sell snapshots inside the same window; their sum is TotalSells.
  /// </summary>
  private readonly List<BigTradeSnapshot> fVolumesCounters = new List<BigTradeSnapshot>();
  /// <summary>
  /// Batches of any direction received while Freeze is set, waiting for ToggleFreeze to replay
  /// them.
  /// </summary>
  private readonly List<BigTrade> bigVolumesBuys = new List<BigTrade>();
  /// <summary>
  /// Four independent alert slots, checked in order by AddPrint.
  /// </summary>
  public TapeAlertSettings AlertSettings = new TapeAlertSettings();

  public SmartTapeFiltersSettings SmartFilterSettings = new SmartTapeFiltersSettings();
  /// <summary>
  /// When false, AddTrades and ReplaceTrade drop input; LoadTrades and RebuildItems do not check
  /// it.
  /// </summary>
  public bool IsEnabled = true;
  private int fTotalBuys;
  private int fTotalSells;
  private double fBuySellPower;
  /// <summary>
  /// Trade history that RebuildItems replays; AddTrades trims it to the newest 500 once it passes
  /// 1000.
  /// </summary>
  private List<BigTrade> bTrades = new List<BigTrade>();
  private readonly WPFTapeColorSettings fColorSettings = new WPFTapeColorSettings();
  /// <summary>
  /// Rebuild staging area: AddPrint inserts at index 0 here, then the rows are appended to fItems
  /// in the same order, so fItems also ends newest-first.
  /// </summary>
  private Collection<BigTradeViewModel> temp = new Collection<BigTradeViewModel>();
  /// <summary>
  /// Written by CheckFilterTypes when a filter matches and read right after by AddPrint for the
  /// alert text.
  /// </summary>
  private string alertMessage = string.Empty;

  private Instrument2 fInstrument;

  public int TotalBuys
  {
    get
    {
      return this.fTotalBuys;
    }

    set
    {
      if (this.fTotalBuys == value)
        return;
      this.fTotalBuys = value;
      this.OnPropertyChanged(nameof (TotalBuys));
    }
  }

  public int TotalSells
  {
    get
    {
      return this.fTotalSells;
    }

    set
    {
      if (this.fTotalSells == value)
        return;
      this.fTotalSells = value;
      this.OnPropertyChanged(nameof (TotalSells));
    }
  }

  public double BuySellPower
  {
    get
    {
      return this.fBuySellPower;
    }

    set
    {
      // A NaN BuySellPower (both totals zero) never compares as close, so each such assignment
      // raises the notification again.
      if (Math.Abs(this.fBuySellPower - value) < double.Epsilon)
        return;
      this.fBuySellPower = value;
      this.OnPropertyChanged(nameof (BuySellPower));
    }
  }

  public ObservableCollection<BigTradeViewModel> Items => this.fItems;

  public Instrument2 Instrument
  {
    get
    {
      return this.fInstrument;
    }

    set
    {
      this.fInstrument = value;
    }
  }

  public WPFTapeColorSettings ColorSettings => this.fColorSettings;

  public bool Freeze { get; set; }

  public event PropertyChangedEventHandler PropertyChanged;

  /// <summary>
  /// Each call subscribes RebuildItems once more, so calling this twice makes every recalculating
  /// color change rebuild twice.
  /// </summary>
  public void SetInstrument(Instrument2 instrument)
  {
    this.Instrument = instrument;
    this.fColorSettings.OnChangindRecalculatingProperty += this.RebuildItems;
    this.RebuildItems();
  }

  /// <summary>
  /// Regenerates every row from bTrades with the current settings, for example after a color
  /// setting change. Clearing lastBigTrade restarts the run count from the first kept trade.
  /// </summary>
  public void RebuildItems()
  {
    lock (this.fLock)
    {
      this.lastBigTrade = (BigTrade) null;
      this.fItems.Clear();
      // Passing false routes rows into temp and suppresses alerts for historical trades.
      foreach (BigTrade fVolumesCounter in this.bTrades)
        this.AddPrint(fVolumesCounter, false);
      foreach (BigTradeViewModel temp in this.temp)
        this.fItems.Add(temp);
      this.temp.Clear();
    }
  }

  /// <summary>
  /// Replaces history with the given list. Rows are built first and the trades are added to bTrades
  /// afterwards, all under the lock.
  /// </summary>
  public void LoadTrades(List<BigTrade> trades)
  {
    lock (this.fLock)
    {
      this.bTrades.Clear();
      this.fItems.Clear();
      this.lastBigTrade = (BigTrade) null;
      foreach (BigTrade trade in trades)
        this.AddPrint(trade, false);
      this.bTrades.AddRange((IEnumerable<BigTrade>) trades);
      foreach (BigTradeViewModel temp in this.temp)
        this.fItems.Add(temp);
      this.temp.Clear();
    }
  }

  /// <summary>
  /// Entry point for live batches. When frozen the batch is parked. Otherwise each trade is stored,
  /// rendered live and snapshotted by direction, and the rolling totals are recomputed. Any
  /// exception is swallowed silently.
  /// </summary>
  public void AddTrades(List<BigTrade> e)
  {
    try
    {
      if (!this.IsEnabled)
        return;
      lock (this.fLock)
      {
        if (this.Freeze)
        {
          this.bigVolumesBuys.AddRange((IEnumerable<BigTrade>) e);
          // Caps the parked buffer: with 520 parked, the oldest 200 are dropped, leaving 320.
          if (this.bigVolumesBuys.Count > 500)
            this.bigVolumesBuys.RemoveRange(0, 200);
        }
        else
        {
          this.bTrades.AddRange((IEnumerable<BigTrade>) e);
          foreach (BigTrade trade in e)
          {
            this.AddPrint(trade, true);
            if (trade.Direction == TradeDirection.Buy)
              this.fVolumesBuysCounters.Add(new BigTradeSnapshot(trade));
            if (trade.Direction == TradeDirection.Sell)
              this.fVolumesCounters.Add(new BigTradeSnapshot(trade));
          }

          // The cutoff is BuySellInterval seconds before the local clock; snapshots stamped
          // earlier leave the window.
          DateTime outDateTime = DateTime.Now.AddSeconds(-this.ColorSettings.BuySellInterval);
          this.fVolumesBuysCounters.RemoveAll((Predicate<BigTradeSnapshot>) (dx => dx.Timestamp < outDateTime));
          this.fVolumesCounters.RemoveAll((Predicate<BigTradeSnapshot>) (dx => dx.Timestamp < outDateTime));
          this.TotalBuys = this.fVolumesBuysCounters.Sum((Func<BigTradeSnapshot, int>) (dx => dx.CumulativeVolume));
          this.TotalSells = this.fVolumesCounters.Sum((Func<BigTradeSnapshot, int>) (dx => dx.CumulativeVolume));
          // Share of sell volume: 300 buys and 100 sells give 100 / 400 = 0.25. With both zero the
          // double division yields NaN.
          this.BuySellPower = (double) this.TotalSells / (this.TotalBuys + this.TotalSells);
          // Once history passes 1000 entries only the newest 500 are kept; 1001 entries become
          // 500.
          if (this.bTrades.Count <= 1000)
            return;
          this.bTrades = this.bTrades.GetRange(this.bTrades.Count - 500, 500).ToList();
        }
      }
    }
    catch
    {
    }
  }

  /// <summary>
  /// Builds the tape rows for one trade. With newvolume true the rows go straight into fItems and
  /// alerts may fire; with false they go to temp and no alert fires. Failures are logged, not
  /// rethrown.
  /// </summary>
  private void AddPrint(BigTrade e, bool newvolume)
  {
    try
    {
      lock (this.fLock)
      {
        // Trades from disabled markets are skipped entirely and do not become lastBigTrade.
        if (this.ColorSettings.DisabledMarkets.Contains(e.Market.Name()))
          return;
        // Year 1 is the default DateTime, so a trade with no timestamp is skipped.
        if (e.Time.Year == 1)
          return;
        Collection<BigTradeViewModel> collection;
        if (!newvolume)
        {
          collection = this.temp;
        }
        else
        {
          collection = (Collection<BigTradeViewModel>) this.fItems;
        }

        bool highlighted = false;
        SolidColorBrush highlightBrush = Brushes.AliceBlue;
        // Extends the price run from the previous trade. For example, previous count 3 and a price
        // 2 higher gives 5, while a price 1 lower gives -1.
        if (this.lastBigTrade != null && this.lastBigTrade.LastPrice != 0)
          e.PlusMinusCount = this.BoolToPlusMinus(e.LastPrice - this.lastBigTrade.LastPrice, this.lastBigTrade.PlusMinusCount);
        int openInterest = 0;
        int previousOpenInterest = 0;
        int openInterestDelta = 0;
        // Open interest is read only for this market group, from the last tick of this trade and
        // of the previous one. A delta is produced only when both readings are nonzero.
        if (this.Instrument.IsRussianMarket())
        {
          OBVENO.Types.Tick lastTick = e.Prints.LastOrDefault<OBVENO.Types.Tick>();
          if (lastTick != null)
            openInterest = lastTick.OI;
          if (this.lastBigTrade != null)
          {
            OBVENO.Types.Tick previousTick = this.lastBigTrade.Prints.LastOrDefault<OBVENO.Types.Tick>();
            if (previousTick != null)
              previousOpenInterest = previousTick.OI;
          }

          if (openInterest != 0 && previousOpenInterest != 0)
            openInterestDelta = openInterest - previousOpenInterest;
        }

        // The four alert slots are exclusive: the first matching slot sets the highlight, and only
        // that slot can raise a sound alert, and only for live trades.
        if (this.CheckFilterTypes(this.AlertSettings.AFilterType, this.AlertSettings.MinFilter, this.AlertSettings.MaxFilter, e))
        {
          highlightBrush = new SolidColorBrush(this.AlertSettings.CumTradesColor);
          highlighted = true;
          if (newvolume && this.AlertSettings.XEnableSoundCumTrades)
            AppSession.Alerts.ShowAlert(new Alert(this.AlertTitle)
            {
              Instrument = this.Instrument.Name,
              Time = DateTime.Now,
              Message = this.alertMessage,
              ForeGround = this.AlertSettings.CumTradesColor,
              BackGround = Colors.Transparent,
              SoundPath = this.AlertSettings.ZSoundFile
            });
        }
        else if (this.CheckFilterTypes(this.AlertSettings.AFilterType2, this.AlertSettings.MinFilter2, this.AlertSettings.MaxFilter2, e))
        {
          highlightBrush = new SolidColorBrush(this.AlertSettings.CumTradesColor2);
          highlighted = true;
          if (newvolume && this.AlertSettings.XEnableSoundCumTrades2)
            AppSession.Alerts.ShowAlert(new Alert(this.AlertTitle)
            {
              Instrument = this.Instrument.Name,
              Time = DateTime.Now,
              Message = this.alertMessage,
              ForeGround = this.AlertSettings.CumTradesColor2,
              BackGround = Colors.Transparent,
              SoundPath = this.AlertSettings.ZSoundFile2
            });
        }
        else if (this.CheckFilterTypes(this.AlertSettings.AFilterType3, this.AlertSettings.MinFilter3, this.AlertSettings.MaxFilter3, e))
        {
          highlightBrush = new SolidColorBrush(this.AlertSettings.CumTradesColor3);
          highlighted = true;
          if (newvolume && this.AlertSettings.XEnableSoundCumTrades3)
            AppSession.Alerts.ShowAlert(new Alert(this.AlertTitle)
            {
              Instrument = this.Instrument.Name,
              Time = DateTime.Now,
              Message = this.alertMessage,
              ForeGround = this.AlertSettings.CumTradesColor3,
              BackGround = Colors.Transparent,
              SoundPath = this.AlertSettings.ZSoundFile3
            });
        }
        else if (this.CheckFilterTypes(this.AlertSettings.AFilterType4, this.AlertSettings.MinFilter4, this.AlertSettings.MaxFilter4, e))
        {
          highlightBrush = new SolidColorBrush(this.AlertSettings.CumTradesColor4);
          highlighted = true;
          if (newvolume && this.AlertSettings.XEnableSoundCumTrades4)
            AppSession.Alerts.ShowAlert(new Alert(this.AlertTitle)
            {
              Instrument = this.Instrument.Name,
              Time = DateTime.Now,
              Message = this.alertMessage,
              ForeGround = this.AlertSettings.CumTradesColor4,
              BackGround = Colors.Transparent,
              SoundPath = this.AlertSettings.ZSoundFile4
            });
        }

        // If both minimums are set, a trade is hidden only when both new ask and new bid volumes
        // fall below them. Otherwise one low side suffices: with MinAsk 100 and MinBid 0, an ask
        // volume of 80 hides the trade. Hidden trades still become lastBigTrade, so the run
        // continues.
        if (this.SmartFilterSettings.MinAsk != 0 && this.SmartFilterSettings.MinBid != 0)
        {
          if (this.SmartFilterSettings.MinAsk > e.NewAsk.Volume && this.SmartFilterSettings.MinBid > e.NewBid.Volume)
          {
            this.lastBigTrade = e;
            return;
          }
        }
        else if (this.SmartFilterSettings.MinAsk > e.NewAsk.Volume || this.SmartFilterSettings.MinBid > e.NewBid.Volume)
        {
          this.lastBigTrade = e;
          return;
        }

        string format = this.ColorSettings.ShowMilliseconds ? @"dd.MM.yy HH:mm:ss.fff" : @"dd.MM.yy HH:mm:ss";
        // MinFilter is inclusive, MaxFilter is exclusive, and a MaxFilter of 0 means no upper
        // limit. Trades outside the range produce no rows but still update lastBigTrade.
        if (e.CumulativeVol >= this.SmartFilterSettings.MinFilter && (e.CumulativeVol < this.SmartFilterSettings.MaxFilter || this.SmartFilterSettings.MaxFilter == 0))
        {
          if (this.SmartFilterSettings.ShowCumulativeTicks)
          {
            SolidColorBrush foreground = new SolidColorBrush(this.ColorSettings.BetweenColor);
            SolidColorBrush background = new SolidColorBrush(this.ColorSettings.AboveAskBelowBid);
            if (e.Direction == TradeDirection.Buy)
              foreground = new SolidColorBrush(this.ColorSettings.BuyColor);
            if (e.Direction == TradeDirection.Sell)
              foreground = new SolidColorBrush(this.ColorSettings.SellColor);
            // A buy above the previous ask or a sell below the previous bid keeps the
            // AboveAskBelowBid background. A highlight also sets isOutside so the alternating
            // background does not overwrite the highlight brush.
            bool isOutside = e.Direction == TradeDirection.Buy && e.LastPrice > e.PrevAsk.Price;
            if (e.Direction == TradeDirection.Sell && e.LastPrice < e.PrevBid.Price)
              isOutside = true;
            if (highlighted)
            {
              background = highlightBrush;
              isOutside = true;
            }

            if (!isOutside)
              background = new SolidColorBrush(e.ID % 2 == 0 ? this.ColorSettings.BackGround2 : this.ColorSettings.BackGround);
            // The quote row is inserted first, then the trade row is inserted above it at index 0,
            // so the quote sits under its trade.
            if (this.ColorSettings.ShowLevelI)
              collection.Insert(0, new BigTradeViewModel(e)
              {
                ID = e.ID,
                Bid = this.FormatPrice(e.PrevBid.Price),
                Ask = this.FormatPrice(e.PrevAsk.Price),
                Sizes = $"{e.PrevBid.Volume} x {e.PrevAsk.Volume}",
                Foreground = foreground,
                Background = background,
                Time = e.Time.AddHours((double)this.Instrument.TimeZoneOffset).ToString(format)
              });
            string data;
            // With a delta of -15 and cumulative volume 40 the cell reads "-40". The sign comes
            // from the delta and the number is the volume.
            if (this.ColorSettings.ShowDoi && openInterestDelta != 0)
              data = $"{(openInterestDelta > 0 ? "+" : "-")}{e.CumulativeVol}";
            else
              data = e.CumulativeVol.ToString((IFormatProvider) CultureInfo.InvariantCulture);
            collection.Insert(0, new BigTradeViewModel(e)
            {
              Time = e.Time.AddHours((double)this.Instrument.TimeZoneOffset).ToString(format),
              ID = e.ID,
              Price = this.FormatPrice(e.FirstPrice),
              Volume = data,
              Bid = this.FormatPrice(e.NewBid.Price),
              Ask = this.FormatPrice(e.NewAsk.Price),
              Sizes = $"{e.NewBid.Volume} x {e.NewAsk.Volume}",
              Avg = ((double) e.CumulativeVol / e.TradesCount).ToString(@"0.0"),
              Foreground = foreground,
              Background = background,
              UpDown = this.BoolToPlusMinus(e.PlusMinusCount),
              OpenInterest = openInterest,
              OpenInterestDelta = openInterestDelta
            });
          }
          else
          {
            SolidColorBrush background = new SolidColorBrush(this.ColorSettings.AboveAskBelowBid);
            SolidColorBrush foreground = new SolidColorBrush(this.ColorSettings.BetweenColor);
            if (e.Direction == TradeDirection.Buy)
              foreground = new SolidColorBrush(this.ColorSettings.BuyColor);
            if (e.Direction == TradeDirection.Sell)
              foreground = new SolidColorBrush(this.ColorSettings.SellColor);
            if (highlighted)
              background = highlightBrush;
            else
              background = new SolidColorBrush(e.ID % 2 == 0 ? this.ColorSettings.BackGround2 : this.ColorSettings.BackGround);
            if (this.ColorSettings.ShowLevelI)
              collection.Insert(0, new BigTradeViewModel(e)
              {
                Time = e.Time.AddHours((double)this.Instrument.TimeZoneOffset).ToString(format),
                ID = e.ID,
                Bid = this.FormatPrice(e.PrevBid.Price),
                Ask = this.FormatPrice(e.PrevAsk.Price),
                Sizes = $"{e.PrevBid.Volume} x {e.PrevAsk.Volume}",
                Foreground = foreground,
                Background = background
              });
            // Price runs within the prints are tracked only when a previous trade exists. They are
            // seeded from this trade's last price and run count.
            int lastPrice = 0;
            int plusMinus = 0;
            if (this.lastBigTrade != null)
            {
              lastPrice = e.LastPrice;
              plusMinus = e.PlusMinusCount;
            }

            foreach (OBVENO.Types.Tick print in e.Prints)
            {
              // The first delta is measured against the previous trade's last open interest, and
              // later ones against the preceding print's. Nothing is computed until a nonzero
              // previous reading exists.
              if (previousOpenInterest != 0)
                openInterestDelta = print.OI - previousOpenInterest;
              previousOpenInterest = print.OI;
              if (this.lastBigTrade != null)
              {
                plusMinus = this.BoolToPlusMinus(print.Print.Price - lastPrice, plusMinus);
                lastPrice = print.Print.Price;
              }

              // Same bounds rule as the cumulative filter: minimum inclusive, maximum exclusive,
              // and 0 means unbounded.
              if (print.Print.Volume >= this.SmartFilterSettings.MinPrintFilter && (print.Print.Volume < this.SmartFilterSettings.MaxPrintFilter || this.SmartFilterSettings.MaxPrintFilter == 0))
              {
                bool isOutside = e.Direction == TradeDirection.Buy && print.Print.Price > e.PrevAsk.Price;
                if (e.Direction == TradeDirection.Sell && print.Print.Price < e.PrevBid.Price)
                  isOutside = true;
                if (!isOutside && !highlighted)
                  background = new SolidColorBrush(e.ID % 2 == 0 ? this.ColorSettings.BackGround2 : this.ColorSettings.BackGround);
                string data;
                if (this.ColorSettings.ShowDoi && openInterestDelta != 0)
                  data = $"{(openInterestDelta > 0 ? "+" : "-")}{print.Print.Volume}";
                else
                  data = print.Print.Volume.ToString((IFormatProvider) CultureInfo.InvariantCulture);
                collection.Insert(0, new BigTradeViewModel(e)
                {
                  Time = e.Time.AddHours((double)this.Instrument.TimeZoneOffset).ToString(format),
                  ID = e.ID,
                  Price = this.FormatPrice(print.Print.Price),
                  Volume = data,
                  Foreground = foreground,
                  Background = background,
                  UpDown = this.BoolToPlusMinus(plusMinus),
                  OpenInterest = print.OI,
                  OpenInterestDelta = openInterestDelta
                });
              }
            }

            // The second print source follows the same run and filter logic but carries no open
            // interest.
            foreach (ZenFireTick zenPrint in e.ZenPrints)
            {
              if (this.lastBigTrade != null)
              {
                plusMinus = this.BoolToPlusMinus(zenPrint.Price - lastPrice, plusMinus);
                lastPrice = zenPrint.Price;
              }

              if (zenPrint.Volume >= this.SmartFilterSettings.MinPrintFilter && (zenPrint.Volume < this.SmartFilterSettings.MaxPrintFilter || this.SmartFilterSettings.MaxPrintFilter == 0))
              {
                bool isOutside = e.Direction == TradeDirection.Buy && zenPrint.Price > e.PrevAsk.Price;
                if (e.Direction == TradeDirection.Sell && zenPrint.Price < e.PrevBid.Price)
                  isOutside = true;
                if (!isOutside && !highlighted)
                  background = new SolidColorBrush(e.ID % 2 == 0 ? this.ColorSettings.BackGround2 : this.ColorSettings.BackGround);
                string data;
                if (this.ColorSettings.ShowDoi && openInterestDelta != 0)
                  data = $"{(openInterestDelta > 0 ? "+" : "-")}{zenPrint.Volume}";
                else
                  data = zenPrint.Volume.ToString((IFormatProvider) CultureInfo.InvariantCulture);
                collection.Insert(0, new BigTradeViewModel(e)
                {
                  ID = e.ID,
                  Price = this.FormatPrice(zenPrint.Price),
                  Volume = data,
                  Foreground = foreground,
                  Background = background,
                  UpDown = this.BoolToPlusMinus(plusMinus),
                  Time = e.Time.AddHours((double)this.Instrument.TimeZoneOffset).ToString(format)
                });
              }
            }

            // If the top row belongs to this trade (same ID and time), it receives the post-trade
            // quote, sizes and average, so the newest row shows the book after the trade.
            if (collection.Count > 0)
            {
              BigTradeViewModel firstItem = collection[0];
              if (firstItem.ID == e.ID && firstItem.Parent.Time == e.Time)
              {
                firstItem.Bid = this.FormatPrice(e.NewBid.Price);
                firstItem.Ask = this.FormatPrice(e.NewAsk.Price);
                firstItem.Sizes = $"{e.NewBid.Volume} x {e.NewAsk.Volume}";
                firstItem.Avg = ((double) e.CumulativeVol / e.TradesCount).ToString(@"0.0");
              }
            }
          }
        }

        this.lastBigTrade = e;
      }
    }
    catch (Exception ex)
    {
      LoggerHelper.LogError((object) this, "Failed to add trade to the tape", ex);
    }
  }

  /// <summary>
  /// Swaps in an updated version of a trade matched by ID and Time. Its snapshots, rows and history
  /// entries are removed, and lastBigTrade becomes the newest remaining history entry. The trade is
  /// then re-added as live, so it lands on top of the tape and may alert again.
  /// </summary>
  public void ReplaceTrade(BigTrade e)
  {
    if (!this.IsEnabled)
      return;
    lock (this.fLock)
    {
      if (this.Freeze)
        return;
      int removedSnapshots = this.fVolumesBuysCounters.RemoveAll((Predicate<BigTradeSnapshot>) (dx => dx.Id == e.ID && dx.Timestamp == e.Time));
      removedSnapshots += this.fVolumesCounters.RemoveAll((Predicate<BigTradeSnapshot>) (dx => dx.Id == e.ID && dx.Timestamp == e.Time));
      IEnumerable<BigTradeViewModel> list = this.fItems.Where((Func<BigTradeViewModel, bool>) (dx => dx.ID == e.ID && dx.Parent.Time == e.Time)).ToList();
      foreach (BigTradeViewModel item in list)
        this.fItems.Remove(item);
      this.bTrades.RemoveAll((Predicate<BigTrade>) (dx => dx.ID == e.ID && dx.Time == e.Time));
      this.lastBigTrade = (BigTrade) null;
      if (this.bTrades.Count != 0)
        this.lastBigTrade = this.bTrades[this.bTrades.Count - 1];
      this.bTrades.Add(e);
      this.AddPrint(e, true);
      // A snapshot is re-added only if one was removed, so a trade already aged out of the window
      // does not re-enter the totals.
      if (removedSnapshots > 0 && e.Direction == TradeDirection.Buy)
        this.fVolumesBuysCounters.Add(new BigTradeSnapshot(e));
      if (removedSnapshots > 0 && e.Direction == TradeDirection.Sell)
        this.fVolumesCounters.Add(new BigTradeSnapshot(e));
      this.TotalBuys = this.fVolumesBuysCounters.Sum((Func<BigTradeSnapshot, int>) (dx => dx.CumulativeVolume));
      this.TotalSells = this.fVolumesCounters.Sum((Func<BigTradeSnapshot, int>) (dx => dx.CumulativeVolume));
      this.BuySellPower = (double) this.TotalSells / (this.TotalBuys + this.TotalSells);
    }
  }

  /// <summary>
  /// Tests one alert slot against a trade. A min and max of both zero disables the slot. Unlike the
  /// smart filter, the max here is inclusive, and a max of 0 removes the upper bound. For example,
  /// type Bid with min 500 matches a sell of cumulative volume 600.
  /// </summary>
  private bool CheckFilterTypes(TapeAlertType atype, int minVol, int maxVol, BigTrade e)
  {
    if (minVol == 0 && maxVol == 0)
      return false;
    if (atype == TapeAlertType.Bid && e.Direction == TradeDirection.Sell && (e.CumulativeVol >= minVol && (e.CumulativeVol <= maxVol || maxVol == 0)))
    {
      this.alertMessage = $"Cum Vol: {e.CumulativeVol} >>> Bid: {minVol}";
      return true;
    }

    if (atype == TapeAlertType.Ask && e.Direction == TradeDirection.Buy && (e.CumulativeVol >= minVol && (e.CumulativeVol <= maxVol || maxVol == 0)))
    {
      this.alertMessage = $"Cum Vol: {e.CumulativeVol} >>> Ask: {minVol}";
      return true;
    }

    if (atype == TapeAlertType.CumulativeTrade && (e.CumulativeVol >= minVol && (e.CumulativeVol <= maxVol || maxVol == 0)))
    {
      this.alertMessage = $"Cum Vol: {e.CumulativeVol} >>> Cum Tvol: {minVol}";
      return true;
    }

    // Best_BidAsk checks the ask side first, so when both sides qualify the message reports the
    // ask.
    if ((atype == TapeAlertType.Best_Ask || atype == TapeAlertType.Best_BidAsk) && (e.NewAsk.Volume >= minVol && (e.NewAsk.Volume <= maxVol || maxVol == 0)))
    {
      this.alertMessage = $"Ask Trade: {e.NewAsk.Volume} >>> Best Trade: {minVol}";
      return true;
    }

    if ((atype == TapeAlertType.Best_Bid || atype == TapeAlertType.Best_BidAsk) && (e.NewBid.Volume >= minVol && (e.NewBid.Volume <= maxVol || maxVol == 0)))
    {
      this.alertMessage = $"Bid Trade: {e.NewBid.Volume} >>> Best Trade: {minVol}";
      return true;
    }

    return false;
  }

  /// <summary>
  /// Keeps only the last PriceDigits characters: "4512.25" with PriceDigits 4 becomes "2.25". A
  /// value of 0, or one not shorter than the text, leaves it whole.
  /// </summary>
  private string FormatPrice(int price)
  {
    string str = this.FormatPrice((double) price);
    if (this.ColorSettings.PriceDigits != 0 && this.ColorSettings.PriceDigits < str.Length)
      str = str.Substring(str.Length - this.ColorSettings.PriceDigits, this.ColorSettings.PriceDigits);
    return str;
  }

  private string FormatPrice(double price)
  {
    // Prices arrive as tick counts, and multiplying by TickSize gives the real price.
    double num1 = price * this.Instrument.TickSize;
    if (this.Instrument.IsFractional)
    {
      double num2 = Math.Truncate(num1);
      // Fractional quotes show the whole part, a colon, then the remainder in 320ths padded to two
      // digits: 125.5 gives "125:160", and 0.015625 gives "0:05".
      string str = Math.Truncate(num1).ToString((IFormatProvider) CultureInfo.InvariantCulture) + ':' + Math.Truncate((num1 - num2) * 320.0).ToString("#00", (IFormatProvider) CultureInfo.InvariantCulture);
      return str;
    }
    else
      return string.Format(this.Instrument.PriceFormat, (object)  num1);
  }

  /// <summary>
  /// Accumulates price changes while they keep the same sign and restarts on a reversal. An
  /// unchanged price keeps the last value. With last 3, a change of +2 gives 5 and a change of -1
  /// gives -1. With last 0, the change itself is returned.
  /// </summary>
  private int BoolToPlusMinus(int current, int last)
  {
    if (current == 0)
      return last;
    if (last == 0)
      return current;
    if (current > 0 && last > 0)
      return last + current;
    if (current > 0 && last < 0)
      return current;
    if (current < 0 && last < 0)
      return last + current;
    if (current < 0 && last > 0)
      return current;
    return 0;
  }

  /// <summary>
  /// Turns a run value into tape text: 0 gives empty, ±1 gives a bare sign, 2 to 10 and -2 to -10
  /// are parenthesized, 11 gives "+(11)" and -11 gives "(-11)".
  /// </summary>
  private string BoolToPlusMinus(int plusMinus)
  {
    switch (plusMinus)
    {
      case 0:
        return string.Empty;
      case 1:
        return "+";
      case -1:
        return "-";
      case 2:
        return "(2)";
      case 3:
        return "(3)";
      case 4:
        return "(4)";
      case 5:
        return "(5)";
      case 6:
        return "(6)";
      case 7:
        return "(7)";
      case 8:
        return "(8)";
      case 9:
        return "(9)";
      case 10:
        return "(10)";
      case -2:
        return "(-2)";
      case -3:
        return "(-3)";
      case -4:
        return "(-4)";
      case -5:
        return "(-5)";
      case -6:
        return "(-6)";
      case -7:
        return "(-7)";
      case -8:
        return "(-8)";
      case -9:
        return "(-9)";
      case -10:
        return "(-10)";
      default:
        if (plusMinus > 10)
          return $"+({plusMinus})";
        if (plusMinus < -10)
          return $"({plusMinus})";
        return string.Empty;
    }
  }

  /// <summary>
  /// Unfreezing replays the parked batch through AddTrades under the same reentrant lock, then
  /// clears it. AddTrades copies the trades into bTrades, so clearing afterwards loses nothing
  /// already stored.
  /// </summary>
  public void ToggleFreeze()
  {
    lock (this.fLock)
    {
      this.Freeze = !this.Freeze;
      if (this.Freeze)
        return;
      this.AddTrades(this.bigVolumesBuys);
      this.bigVolumesBuys.Clear();
    }
  }

  /// <summary>
  /// Each call lowers every visible row's opacity by 0.02, so a row at 1.0 takes about 50 calls to
  /// fade. Rows already at or below zero are skipped.
  /// </summary>
  public void FadeItems()
  {
    foreach (BigTradeViewModel item in this.fItems)
    {
      if (item.Opacity <= 0.0)
        continue;
      item.Opacity -= 0.02;
    }
  }

  [MethodId]
  protected void OnPropertyChanged(string propertyName)
  {
    // The handler is copied to a local first, so an unsubscribe between the null check and the
    // call cannot leave it null.
    PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
    if (propertyChanged == null)
      return;
    propertyChanged((object) this, new PropertyChangedEventArgs(propertyName));
  }
}
