/*
 * Builds a cumulative signed volume line from big trades: Buy trades add their volume, other
 * directions except Between subtract it, and the total restarts at each new session. History is
 * requested when the first bar is calculated. Its trades are sorted, matched to the candle whose
 * time span holds them, and kept in _trades, so a settings change can zero every series and replay
 * them. Later trades go to the newest candle. A repeat of the last stored trade first undoes its
 * earlier effect using saved snapshots.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using OBVENO.Types;
using OBVENO.DataFeedsCore;
using OBVENO.Common.Logging;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.other;
using SyveFen.Indicators.IndicatorsParameters;
using ChartWindows;

public sealed class MarketPowerIndicator : Indicator
{

	#region Fileds {CurrentEditZone ...
#pragma warning disable 0649
	private readonly MarketEventHub _HMarket;
	private readonly Instrument2 instrument;
	private readonly ChartCore chart;
	private bool _first = true;
	private double total;
	private DateTime dTotal;
	/// <summary>
	/// _data2 holds the running total per bar, _data3 its smoothed average and _data40 each bar's
	/// net signed volume. _data6 holds the bar's tracked low, with the high in a PriceBar. _data5
	/// is only seeded at index 0 here.
	/// </summary>
	private readonly DataSeries _data2, _data3, _data5, _data6,_data40;
	private double _maxTotal;
	private double _minTotal;
	private int _volume;
	/// <summary>
	/// Stays zero until the first hub batch arrives; that batch is dropped and history is requested
	/// again.
	/// </summary>
	private int _volume1;
	private readonly object obj=new object();
	/// <summary>
	/// Holds every trade passed with bUpdate true, in arrival order, for RecalcBarChart to replay.
	/// </summary>
	private readonly List<BigTrade> _trades = new List<BigTrade>();
	/// <summary>
	/// Set once a history batch has been applied; live batches are ignored until then.
	/// </summary>
	private bool FirstLoad;
	/// <summary>
	/// _s and s1 hold total and _volume as they were before the last new trade, so a repeat of that
	/// trade can undo it.
	/// </summary>
	private double _s;
	private int s1;
	/// <summary>
	/// These are taken before the last new trade: VPt1 is the bar's histogram value, and VPt2 and
	/// VPt3 are its tracked max and min.
	/// </summary>
	private double VPt1, VPt2, VPt3;
	/// <summary>
	/// Bar index the last new trade was applied to; repeats are forced onto it.
	/// </summary>
	private int _zz1;
	private int lastPos = -1;
#pragma warning restore 0649
	#endregion
	#region Constructor, finalizer
	public MarketPowerIndicator(CandleCreator InCore, string Name, MarketPowerSettings mp, ChartCore InChart)
	  : base(InCore, Name)
	{
		this.chart = InChart;
		this.instrument = InChart.Data.Instrument;
		if (this.instrument == null)
			return;
		this._HMarket = new MarketEventHub(this.instrument);
		this._data6 = new DataSeries();
		this._data6.VisualType = VisualMode.HighLow;
		this._data6.ShowCurrentValue = false;
		this._data6.GetValue(0).Color = mp.HighLow;
		this.DataSerieses.Add((DataSeries)this._data6);
		this._data5 = new DataSeries();
		this._data5.VisualType = VisualMode.Line;
		this._data5.OverlayOnPrice = false;
		this._data5.ShowCurrentValue = false;
		this._data5.SetValue(new Value() { value = (double)0.0, Color = Color.Gray }, 0);
		this.DataSerieses.Add((DataSeries)this._data5);

		this._data2 = new DataSeries();
		this._data2.VisualType = VisualMode.Line;
		this._data2.OverlayOnPrice = false;
		this._data2.SetValue(new Value() { value = (double)0.0, Color = Color.Gray }, 0);
		this.DataSerieses.Add((DataSeries)this._data2);
		this._data3 = new DataSeries();
		this._data3.VisualType = VisualMode.Line;
		this._data3.OverlayOnPrice = false;
		this._data3.ShowCurrentValue = false;
		this._data3.SetValue(new Value() { value = (double)0.0, Color = Color.Gray }, 0);
		this.DataSerieses.Add((DataSeries)this._data3);
		this._data2.Width = mp.width;
		this._data2.Digits = this.instrument.GetDecimals() + 3;
		this._data40 = new DataSeries();
		this._data40.VisualType = VisualMode.Hide;
		this.DataSerieses.Add((DataSeries)this._data40);
		this.Settings = (IndicatorSettings)mp.Clone();
		this.SetGeneralSettings();
		// Any settings change reapplies the visual modes and rebuilds every series from the stored
		// trades.
		this.Settings.OnChange += (EventHandler)((xx,y)=>
		                         {
		                         	SetGeneralSettings();
		                         	this.RecalcBarChart();
		                         });
	}
	/// <summary>
	/// Without cumulative mode, the total and SMA lines hide and the per-bar histogram shows. With
	/// it, the SMA shows only with ShowSMA and the high/low is drawn as Lower instead of HighLow.
	/// </summary>
	private void SetGeneralSettings()
	{
		MarketPowerSettings mp=(MarketPowerSettings)this.Settings;
		this._data6.GetValue(0).Color = mp.HighLow;
		if (mp.ShowHighLow)
		{
			if (mp.ShowCumulative)
				this._data6.VisualType = VisualMode.Lower;
			else
				this._data6.VisualType = VisualMode.HighLow;
		}
		else
		{
			this._data6.VisualType = VisualMode.Hide;
		}
		if (!mp.ShowCumulative)
		{
			this._data2.VisualType = this._data3.VisualType = VisualMode.Hide;
			this._data40.VisualType = VisualMode.Histogram;
		}
		else
		{
			this._data2.VisualType = this._data3.VisualType = VisualMode.Line;
			this._data40.VisualType = VisualMode.Hide;
			this._data3.VisualType = mp.ShowSMA ? VisualMode.Line : VisualMode.Hide;
		}
	}
	#endregion
	#region Methods
	private void GetBigTradesHistory()
	{
		// Start with the last candle's begin time, push it forward by TimeZoneOffset, then step
		// back TimeZoneOffset from that day's midnight. When the exchange reports a working
		// session, its bounds in UTC replace this window.
		DateTime PlayBackTimeFrom = this.chart.Data.CandleCreator.RawCandles[this.chart.Data.CandleCreator.RawCandles.Count - 1].BeginTime;
		DateTime PlayBackTimeTo = PlayBackTimeFrom.AddHours(this.instrument.TimeZoneOffset);
		PlayBackTimeFrom = PlayBackTimeTo.Date.AddHours(-this.instrument.TimeZoneOffset);
		PlayBackTimeTo = this.chart.Data.CandleCreator.RawCandles[this.chart.Data.CandleCreator.RawCandles.Count - 1].LastTime;
		if (instrument.Exchange != null)
		{
			var workingDateTime = instrument.Exchange.GetWorkingDateTime(PlayBackTimeTo, true);
			if (workingDateTime != null)
			{
				PlayBackTimeFrom = instrument.Exchange.ToUtcTime(workingDateTime.Item1);
				PlayBackTimeTo = instrument.Exchange.ToUtcTime(workingDateTime.Item2);
			}
		}
		this.instrument.RequestBigTrades(PlayBackTimeFrom, PlayBackTimeTo, this._HMarket.TrackedIndex, 0, 0, chart.Data.IsHistoryOnly, this._HMarket);
	}
	private void StartUpdate()
	{
		if (this.instrument == null)
			return;
		// Runs once, from the first CalculateBar call, and subscribes to the hub before history is
		// requested.
		this._HMarket.SubscribeBigTradesUpdated(new BigTradeListHandler(this.QuerySetUpdate));
		this.GetBigTradesHistory();
		this.State = GetState();
	}
	private string GetState()
	{
		int num;
		MarketPowerSettings mp = (MarketPowerSettings)this.Settings;
		// VolFrom 10, VolTo 50 and 250 counted volume give "Vol10-50_N250" plus the looked-up
		// string; VolTo 0 drops the "-50" part.
		string str1 = "Vol" + (((num = mp.VolFrom) == 0) ? "0" : num.ToString((IFormatProvider)CultureInfo.InvariantCulture));
		string str2 = mp.VolTo == 0 ? str1 : str1 + "-" + mp.VolTo.ToString((IFormatProvider)CultureInfo.InvariantCulture);
		string local = str2 + "_N" + this._volume.ToString((IFormatProvider)CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879444614);
		return local;
	}
	private void QuerySetUpdate(List<BigTrade> incoming, int newCandel)
	{
		lock (obj)
		{
			// The first batch is discarded: the tracked index is reset and the history window
			// requested again, so only later batches are applied.
			if (_volume1 == 0)
			{
				_volume1 = 1;
				_HMarket.ResetTrackedIndex();
				GetBigTradesHistory();
				return;
			}
			this.instrument.AddBigTradesHandler(new Instrument2.BigTradeHandler(QuerySetUpdate));
			this.instrument.AddTradeHandler(new Instrument2.TradeCallback(OnNewTrade));
			// Sorting by time lets each search resume at the candle the previous trade matched.
			// Trades outside every candle's BeginTime to LastTime span are skipped.
			incoming = incoming.OrderBy(sBigTrade => sBigTrade.Time).ToList<BigTrade>();
			try
			{
				int startFrom = 0;
				foreach (BigTrade VBigTrade in incoming)
				{
					DateTime time = VBigTrade.Time;
					for (int index = startFrom; index < this.Candles.Count; index++)
					{
						if (this.Candles[index].BeginTime <= time && this.Candles[index].LastTime >= time)
						{
							startFrom = index;
							this.ProcessBigTrade(VBigTrade, true, index, false);
							break;
						}
					}
				}
				this.FirstLoad = true;
				this.Refresh();
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug((object)this, ex.Message);
			}
			this.chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
		}
	}
	private void OnNewTrade(BigTrade vbt)
    {
    	lock (obj)
    		ProcessBigTrade(vbt, true, this.chart.Data.Candles.Count - 1 , true);
    }
	public override void CalculateBar(int i)
	  {
	   MarketPowerSettings mp = (MarketPowerSettings)this.Settings;
	   if (this._first)
	   {
	    this._first = false;
	    this.StartUpdate();
	   }
	   if (i > 0)
	   {
	    Value valueDataSeries = this._data2.GetValue(i);
	    // A bar whose total is still within 1E-07 of zero inherits the previous bar's total, so
	    // the line stays flat across bars without qualifying trades.
	    if (Math.Abs(valueDataSeries.value) < 1E-07)
	    {
	     valueDataSeries.value = this._data2.GetValue(i - 1).value;
	     valueDataSeries.Color = mp.LineColor;
	    }
	   }
	   this._data2.GetValue(0).Color = mp.LineColor;
	   Value valueDataSeries1 = this._data3.GetValue(i);
	   valueDataSeries1.value = MovingCalculations.CalcSmoothedAverage(i, this._data2, this._data3, mp.period);
	   valueDataSeries1.Color = mp.MALineColor;
	   this._data2.Width = mp.width;
	   this.CalculateMaxMin(i);
	  }
	public override void Delete()
	{
		try
		{
			this.instrument.RemoveBigTradesHandler(new Instrument2.BigTradeHandler(QuerySetUpdate));
			this.instrument.RemoveTradeHandler(new Instrument2.TradeCallback(OnNewTrade));
		}
		catch { }
		base.Delete();
	}
	private void RecalcBarChart()
	{
		this.State = this.GetState();
		lock (obj)
		{
			// Everything derived from trades is zeroed first so the replay counts nothing twice.
			this._volume = 0;
			this.total = 0.0;
			this._data2.Values.Clear();
			this._data40.Values.Clear();
			this._data3.Values.Clear();
			this._data2.GetValue(0).Color = ((MarketPowerSettings)this.Settings).LineColor;
			this._data2.Width = ((MarketPowerSettings)this.Settings).width;
			foreach (DataSeries dataSeries in this.DataSerieses)
			{
				foreach (Value valueDataSeries in dataSeries.Values)
					valueDataSeries.value = 0.0;
			}
			foreach (MaxMin maxMin in this.MaxMinValues)
				maxMin.Maximum = maxMin.Minimum = 0.0;
			int startFrom = 0;
			lock (_trades)
			{
				// Replays with bUpdate false, so _trades is not appended to while it is being
				// enumerated.
				foreach (BigTrade VBigTrade in this._trades)
				{
					DateTime time = VBigTrade.Time;
					for (int i = startFrom; i < this.Candles.Count; ++i)
					{
						if (this.Candles[i].BeginTime <= time && this.Candles[i].LastTime >= time)
						{
							startFrom = i;
							this.ProcessBigTrade(VBigTrade, false, i, false);
							break;
						}
					}
				}
			}
			this.Refresh();
		}
	}
	private void QuerySetUpdate(List<BigTrade> VBigTrades)
	{
		try
		{
			lock (obj)
			{
				// Live batches are skipped on history-only charts and before a history batch has
				// been applied; each trade goes to the newest candle.
				if (this.chart.Data.IsHistoryOnly)
					return;
				if (!this.FirstLoad)
					return;
				foreach (BigTrade VBigTrade in VBigTrades)
					this.ProcessBigTrade(VBigTrade, true, this.chart.Data.Candles.Count - 1, false);
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug((object)this, ex.Message);
		}
	}
	private void ProcessBigTrade(BigTrade VBigTrade, bool bUpdate, int idx, bool First)
	{
		try
		{
			bool lokkingForIt = false;
			lock (_trades)
			{
				// A repeat is recognised only against the last stored trade and only when First is
				// set. It replaces that trade, and total and _volume roll back to their values
				// from before it.
				if (First && _trades.Count > 0 && (_trades[_trades.Count - 1].ID == VBigTrade.ID && _trades[_trades.Count - 1].Time == VBigTrade.Time))
				{
					_trades[_trades.Count - 1] = VBigTrade;
					total = _s;
					this._volume = s1;
				}
				else
				{
					lokkingForIt = true;
					if (bUpdate)
						_trades.Add(VBigTrade);
				}
			}

			if (lokkingForIt)
			{
				_s = total;
				s1 = this._volume;
			}

			// A repeat lands on the bar the original used even if the newest candle has moved on;
			// a new trade records its bar.
			if (!lokkingForIt && idx != _zz1)
				idx = _zz1;
			else
				_zz1 = idx;

			// Moving to another bar restarts the tracked max and min from zero.
			if (lastPos != idx)
			{
				lastPos = idx;
				_maxTotal = _minTotal = VPt2 = VPt3 = 0;
			}

			// The running total restarts when the trade's LastTime opens a new session relative to
			// dTotal.
			if (chart.Data.IsNewSession(dTotal, VBigTrade.LastTime, true))
			{
				total = 0;
				dTotal = VBigTrade.LastTime;
			}
			MarketPowerSettings mp = (MarketPowerSettings)this.Settings;
			// A trade qualifies when it is not Between and its volume is at least VolFrom and at
			// most VolTo, where VolTo 0 means no upper limit.
			if (VBigTrade.Direction != TradeDirection.Between && VBigTrade.CumulativeVol >= mp.VolFrom && (VBigTrade.CumulativeVol <= mp.VolTo || mp.VolTo == 0))
			{
				total += (double)VBigTrade.CumulativeVol * (VBigTrade.Direction == TradeDirection.Buy ? 1 : -1);
				this._volume += VBigTrade.CumulativeVol;
				this.State = GetState();
			}
			else
			{
				// For a new trade that fails the filter, only snapshots are taken. For a repeat,
				// the histogram and high/low go back to their state before the original, so its
				// earlier effect is removed.
				Value histogramValue = this._data40.GetValue(idx);
				if (lokkingForIt)
				{
					VPt1 = histogramValue.value;
					VPt2 = this._maxTotal;
					VPt3 = this._minTotal;
				}
				else
				{
					histogramValue.value = this.VPt1;
					Value valueDataSeries1 = this._data6.GetValue(idx);
					if (valueDataSeries1.AdditionalObj == null)
						valueDataSeries1.AdditionalObj = new PriceBar();
					PriceBar priceBar1 = (PriceBar)valueDataSeries1.AdditionalObj;
					this._maxTotal = priceBar1.High = this.VPt2;
					this._minTotal = valueDataSeries1.value = this.VPt3;
					valueDataSeries1.Color = mp.HighLow;
				}
				this._data2.SetValue(new Value() { value = (double)this.total, Color = mp.LineColor }, idx);
				return;
			}
			if (this.chart.Data.Candles.Count != 0)
			{
				this._data2.SetValue(new Value() { value = this.total, Color = mp.LineColor }, idx);
				Value valueDataSeries = this._data40.GetValue(idx);
				valueDataSeries.Color = mp.LineColor;
				// A new trade snapshots the bar's histogram, max and min; a repeat restores them
				// so the updated volume replaces the old one.
				if (lokkingForIt)
				{
					VPt1 = valueDataSeries.value;
					VPt2 = this._maxTotal;
					VPt3 = this._minTotal;
				}
				else
				{
					valueDataSeries.value = this.VPt1;
					this._maxTotal = this.VPt2;
					this._minTotal = this.VPt3;
				}
				// A histogram of 20 plus a buy of 50 gives 70. If the same trade then arrives with
				// 70, the histogram is restored to 20 and becomes 90, and total likewise restarts
				// from its snapshot.
				valueDataSeries.value += (double)VBigTrade.CumulativeVol * (VBigTrade.Direction == TradeDirection.Buy ? 1 : -1);
				// The high/low follows the running total in cumulative mode and the bar's
				// histogram value otherwise.
				if (mp.ShowCumulative)
				{
					// A max or min of exactly 0 counts as unset, so the first value on a bar
					// always takes it.
					if (this.total > this._maxTotal || this._maxTotal == 0.0)
						this._maxTotal = this.total;
					if (this.total < this._minTotal || this._minTotal == 0.0)
						this._minTotal = this.total;
				}
				else
				{
					if (valueDataSeries.value > this._maxTotal || this._maxTotal == 0.0)
						this._maxTotal = valueDataSeries.value;
					if (valueDataSeries.value < this._minTotal || this._minTotal == 0.0)
						this._minTotal = valueDataSeries.value;
				}
				Value valueDataSeries1 = this._data6.GetValue(idx);
				if (valueDataSeries1.AdditionalObj == null)
					valueDataSeries1.AdditionalObj = (object)new PriceBar();
				valueDataSeries1.Color = mp.HighLow;
				valueDataSeries1.value = this._minTotal;
				// The high is stored in the PriceBar and the low in the value itself; this
				// replaces the PriceBar created just above.
				valueDataSeries1.AdditionalObj = (object)new PriceBar() { High = this._maxTotal, Low = this._minTotal };
				this.CalculateMaxMin(idx);
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug((object)this, ex.Message);
		}
	}
	#endregion
}
