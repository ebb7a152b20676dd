/*
 * Keeps a candle series twice, as raw Candle objects and as IndicatorCandle conversions made with
 * the tick size set at construction, changing both lists together. The SetOn…Event methods notify
 * subscribers, raising the raw-candle event before the indicator event.
 */
namespace SyveFen
{
	using System;
	using System.Collections.Generic;

	using OBVENO.Common;
	using OBVENO.Indicators;
	using OBVENO.Types;

	public class CandleCreator : ICandleCreator
	{
		protected decimal TickSize;

		private string _name = string.Empty;

		/// <summary>
		/// Kept index-aligned with OBVENOCandles: every add and remove touches both lists at the same
		/// positions.
		/// </summary>
		private List<IndicatorCandle> _candles = new List<IndicatorCandle>();

		public List<Candle> OBVENOCandles = new List<Candle> { };

		public CandleCreator(decimal tickSize)
		{
			this.TickSize = tickSize;
		}

		public string Name
		{
			get => this._name;
			set => this._name = value;
		}

		public List<IndicatorCandle> Candles => this._candles;

		public event Action<IndicatorCandle> OnNewCandle;

		public event Action<IndicatorCandle> OnRemoveCandle;

		public event Action<IndicatorCandle> OnCandleChanged;

		public event CandleEventHandler OnNewOBVENOCandle;

		public event CandleEventHandler OnRemoveOBVENOCandle;

		public event CandleEventHandler OnOBVENOCandleChanged;

		/// <summary>
		/// Removes the oldest count entries from the front of both lists; count must not exceed the
		/// list length.
		/// </summary>
		public void RemoveCandles(int count)
		{
			this.OBVENOCandles.RemoveRange(0, count);
			this._candles.RemoveRange(0, count);
		}

		public void AddCandle(Candle candle)
		{
			this.OBVENOCandles.Add(candle);
			this._candles.Add(candle.IndicatorCandle(this.TickSize));
		}

		public void RemoveCandle(int i)
		{
			this.OBVENOCandles.RemoveAt(i);
			this._candles.RemoveAt(i);
		}

		/// <summary>
		/// Only raises events; neither list is changed here.
		/// </summary>
		public void SetOnRemoveCandleEvent(Candle cand)
		{
			try
			{
				this.OnRemoveOBVENOCandle?.Invoke(cand);
				this.OnRemoveCandle.SafeInvoke<IndicatorCandle>(cand.IndicatorCandle(this.TickSize));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Overwrites the last indicator entry, so the candle must already have been added. On an
		/// empty list the index is -1 and throws, and the empty catch then skips the indicator
		/// event.
		/// </summary>
		public void SetOnNewCandleEvent(Candle cand)
		{
			try
			{
				this.OnNewOBVENOCandle?.Invoke(cand);
				this._candles[this._candles.Count - 1] = cand.IndicatorCandle(this.TickSize);
				this.OnNewCandle.SafeInvoke<IndicatorCandle>(cand.IndicatorCandle(this.TickSize));
			}
			catch
			{
			}
		}

		public void SetOnCandleChangedEvent(Candle cand)
		{
			try
			{
				this.OnOBVENOCandleChanged?.Invoke(cand);
				this._candles[this._candles.Count - 1] = cand.IndicatorCandle(this.TickSize);
				this.OnCandleChanged.SafeInvoke<IndicatorCandle>(cand.IndicatorCandle(this.TickSize));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Does nothing here; a derived class can override it.
		/// </summary>
		public virtual void AddBigTrade(BigTrade t)
		{
		}

		public virtual void UpdateBigTrade(BigTrade t)
		{
		}

		public virtual void AddTick(Tick t)
		{
		}

		/// <summary>
		/// Converts candles in order after the bulk append, so indices stay aligned.
		/// </summary>
		public void AddCandles(List<Candle> candles)
		{
			this.OBVENOCandles.AddRange(candles);
			foreach (Candle candle in candles)
			{
				this._candles.Add(candle.IndicatorCandle(this.TickSize));
			}
		}
	}
}
