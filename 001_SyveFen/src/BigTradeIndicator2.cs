/*
 * Draws large trades as price-level clusters over the chart's candles. Loading starts on the first
 * CalculateBar call. It subscribes to the event hub and requests trade history for the current
 * session. The first reply only triggers a second request. Later replies are sorted, matched to
 * candles, filtered by volume and split into four series by trade direction and by whether ask or
 * bid volume is larger. After the first full load, live trades go onto the last candle, and a
 * settings change clears the series and replays every stored trade, all under one shared lock.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Linq;
using System.Collections.Generic;
using OBVENO.DataFeedsCore;
using Color = System.Drawing.Color;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using ChartWindows;

public sealed class BigTradeIndicator2 : SyveFen.Indicators.Indicator
{
	private MarketEventHub eventHub;
	private Instrument2 instrument;
	/// <summary>
	/// Zero until the first history reply arrives; that reply is dropped and history is requested
	/// again, after which the value stays 1.
	/// </summary>
	private int loadStage;
	private SyveFen.Chartingg.ChartCore chart;
	/// <summary>
	/// Every trade received so far, kept so a settings change can rebuild the series from it.
	/// </summary>
	private readonly System.Collections.Generic.List<OBVENO.Types.BigTrade> bigTrades = new System.Collections.Generic.List<OBVENO.Types.BigTrade>();
	private bool firstLoad = true; 
	/// <summary>
	/// Makes CalculateBar start loading only once.
	/// </summary>
	private bool needsLoad = true; 
	/// <summary>
	/// Guards bigTrades and the series against concurrent use by the live trade handler, the
	/// history reply and the settings handler.
	/// </summary>
	private object syncRoot = new object();
	
	public BigTradeIndicator2(Instrument2 dir, SyveFen.Chartingg.ChartCore db, MarketSpreaderSettings set) : 
	base(db.Data.CandleCreator, ResourceStrings.LookupString(-1879465342))
	{			
		chart = db;
		instrument = dir;
		eventHub = new MarketEventHub(instrument);
		
		// Series order matters: AddBigTrade uses index 0 for a buy with larger ask volume, 1 for
		// other buys, 2 for a sell with larger ask volume and 3 for other sells.
		DataSerieses.Add(new DataSeries(){VisualType = VisualMode.BigTrades});
		DataSerieses[0].OverlayOnPrice = true;

		DataSerieses.Add(new DataSeries(){VisualType = VisualMode.BigTrades});
		DataSerieses[1].OverlayOnPrice = true; 

		DataSerieses.Add(new DataSeries(){VisualType = VisualMode.BigTrades});
		DataSerieses[2].OverlayOnPrice = true; 
		
		DataSerieses.Add(new DataSeries(){VisualType = VisualMode.BigTrades});
		DataSerieses[3].OverlayOnPrice = true;

		Settings = set.Clone();
		
		// Any settings change rebuilds all four series through SettingsOnOnChange.
		Settings.OnChange += SettingsOnOnChange;
	}

	private void RequestHistory()
	{
		DateTime startTime;
    	DateTime endTime;

        // Needs at least one raw candle. The start is midnight of the last candle's local day,
        // expressed in UTC: with offset 3 and a begin time of 22:30, shifting gives 01:30 the next
        // day, its date is midnight, and subtracting 3 hours gives 21:00 of the candle's UTC day.
        var shifted  = chart.Data.CandleCreator.RawCandles[chart.Data.CandleCreator.RawCandles.Count - 1].BeginTime.AddHours(instrument.TimeZoneOffset);
        startTime = shifted.Date.AddHours(-instrument.TimeZoneOffset);
        endTime = chart.Data.CandleCreator.RawCandles[chart.Data.CandleCreator.RawCandles.Count - 1].LastTime;
		
		// When the exchange finds a session containing the last candle's end, the session bounds
		// replace the day bounds.
		if (instrument.Exchange != null)
		{
			var session = instrument.Exchange.GetWorkingDateTime(endTime, true);
			
			if (session != null)
			{
				startTime = instrument.Exchange.ToUtcTime(session.Item1);
				endTime = instrument.Exchange.ToUtcTime(session.Item2);
			}
		}

	    instrument.RequestBigTrades(startTime, endTime, eventHub.TrackedIndex, 0, 0, chart.Data.IsHistoryOnly, eventHub);
	}
	
	private void StartLoading()
	{
		eventHub.SubscribeBigTradesUpdated(OnBigTradesReceived);
		RequestHistory();
	}
	
	private void OnBigTradesReceived(System.Collections.Generic.List<OBVENO.Types.BigTrade> list1, int value)
	{
        lock ( syncRoot ) 
        {
		// The first reply is discarded: the tracked index is reset and the same range is requested
		// again.
		if (loadStage == 0)
		{	
			loadStage = 1;
			eventHub.ResetTrackedIndex();
			RequestHistory();
			return;
		}
		
		// Sorting lets startIndex only move forward, so each trade's candle search resumes at the
		// previous match; trades outside every candle are skipped.
		list1 = list1.OrderBy(trade => trade.Time).ToList();
		
		var startIndex = 0; 

		foreach (var word in list1)
		{
			var tempDate = word.Time;

			for (var i = startIndex; i < Candles.Count; i++)
			{
				if (Candles[i].BeginTime <= tempDate && Candles[i].LastTime >= tempDate)
				{
					startIndex = i;
					AddBigTrade(word, i);
					break;
				}
			}
		}
		
		Refresh();
		
		// Runs once: stores the history and hooks live trades, each of which is placed on the last
		// candle.
		if (firstLoad)
		{
			bigTrades.AddRange(list1);
			
			instrument.AddBigTradesHandler(temp => 
            {
                // Live trades take the same lock as the history path, so they cannot interleave
                // with a rebuild.
                lock ( syncRoot ) 
                { 
                   bigTrades.AddRange(temp);
					foreach (var trade in temp)
					{
						AddBigTrade(trade, Candles.Count-1);
					}
                }
            });

			firstLoad = false;
		}

		chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
		
        }
	}
	
	private string GetTradeDescription(OBVENO.Types.BigTrade list2)
	{	
        var direction = ResourceStrings.LookupString(-1879465631);
        var side = ResourceStrings.LookupString(-1879464097);		
		
		// The side and direction texts start from defaults and switch when ask volume exceeds bid
		// volume or when the trade is a buy.
		if (list2.NewAsk.Volume > list2.NewBid.Volume)
		{
            side = ResourceStrings.LookupString(-1879464122);
		}
	
        if (list2.Direction == TradeDirection.Buy)
		{
            direction = ResourceStrings.LookupString(-1879465605);
		}
		
		var format = ResourceStrings.LookupString(-1879464117);
		
        // Format arguments in order: formatted price, direction, total volume, bid volume, ask
        // volume, side.
        return string.Format(format, chart.Data.FormatPrice(list2.FirstPrice), direction, list2.CumulativeVol, list2.NewBid.Volume, list2.NewAsk.Volume ,side);
	}
	
	private void AddBigTrade(OBVENO.Types.BigTrade trade, int index)
	{
		// Volumes are rescaled before the filters whenever the chart scale is not 1.
		if (chart.Parameters.ChartScale != 1)
		{
			trade = trade.ScaleIt(chart.Parameters.ChartScale, chart.Parameters.ScaleByLowerValue);
		}

		var settings = (MarketSpreaderSettings)Settings;
		
		// With MinVol 50 and MaxVol 200, volumes 30 and 250 are dropped and 120 is drawn; MaxVol 0
		// removes the upper limit, so 250 is drawn too.
		if (trade.CumulativeVol < settings.MinVol)
		{
			return;
		}

		if (trade.CumulativeVol < settings.MaxVol || settings.MaxVol == 0)
		{

            // A direction that is neither Buy nor Sell stays on series 0 in DodgerBlue.
            var series = DataSerieses[0];

            var color = Color.DodgerBlue;
        
			if (trade.Direction == TradeDirection.Buy)
			{
				if (trade.NewAsk.Volume > trade.NewBid.Volume)
				{
				    series = DataSerieses[0];
					color = settings.BuyColorAsk;
				}
				else
				{
					series = DataSerieses[1];
					color = settings.BuyColorBid;
				}
			}

			if (trade.Direction == TradeDirection.Sell)
			{
				if (trade.NewAsk.Volume > trade.NewBid.Volume)
				{
					series = DataSerieses[2];
					color = settings.SellColorAsk;
				}
				else
				{
					series = DataSerieses[3];
					color = settings.SellColorBid;
				}
			}
			
			var value = series.GetValue(index); 
			
			// Each candle's cluster is created on its first trade, so its color and opacity come
			// from that trade.
			if (value.AdditionalObj == null)
			{
			    value.AdditionalObj = new ClusterData2
			    {
			        MinBigTrade = settings.MinVol,
			        Values = new System.Collections.Generic.List<PriceLevel>(),
			        VisualType = settings.VisualType,
			        Size = settings.Size, 
			        FixedSizes = settings.FixedSizes 
			    };
				
				value.CLusterGradientRate = settings.ClusterOpacility;
				value.Color = color; 
			}

			var obj = (ClusterData2)value.AdditionalObj;
			var temps = obj.Values;
			// Trades at the same opening price share one level, which keeps the largest volume and
			// gains one description line per trade.
			var word = temps.FirstOrDefault(level => level.OpenPrice == trade.FirstPrice);
		
			if (word == null)
			{
				word = new PriceLevel
				{
					Price = trade.FirstPrice,
					OpenPrice = trade.FirstPrice,
					MaxVolume = trade.CumulativeVol,
					Text = string.Format(ResourceStrings.LookupString(-1879464148), GetTradeDescription(trade), System.Environment.NewLine)
				};
							
				obj.Values.Add(word);
			}
			else
			{
				if (word.MaxVolume < trade.CumulativeVol)
				{
					word.MaxVolume = trade.CumulativeVol;
				}
				
				word.Text += string.Format(ResourceStrings.LookupString(-1879464148), GetTradeDescription(trade), System.Environment.NewLine);
			}
		}
	}
	
	public override void CalculateBar(int index)
	{
		// History is fetched once, on the first bar calculation, not once per bar.
		if (needsLoad)
		{
			needsLoad = false;
            StartLoading();
		}
	}

	private void SettingsOnOnChange(object snender, System.EventArgs eventArgs)
	{
		Refresh();

	    // C# locks are reentrant, so OnBigTradesReceived can take this lock again on the same
	    // thread; clearing and replaying under one lock keeps live trades from landing in between.
	    lock ( syncRoot ) 
	    {
      		DataSerieses[0].Values.Clear();
	        DataSerieses[1].Values.Clear();
	        DataSerieses[2].Values.Clear();
	        DataSerieses[3].Values.Clear();

	        // Replays every stored trade so the new filters and colors apply; the second argument
	        // is not read.
	        OnBigTradesReceived(bigTrades, 1);
	    }
	}
}
