/*
 * Two chart indicators built on the Indicator base class. OpenInterestIndicator turns each
 * candle's open interest into a plotted series, and a second series holds a flat zero line. The
 * plotted value is either the clipped level, the change from the previous bar, or that change
 * summed from the start of each session. SessionColorIndicator groups bars into daily time windows
 * taken from its settings and shades each window's column range on the chart. Each indicator
 * clones its settings and subscribes to OnChange, which resets derived state and then calls
 * Refresh. Draw reads the session list under the same lock that CalculateBar uses to extend it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SyveFen.Indicators.other;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Chartingg;
using OBVENO.Common.Logging;
using ChartWindows;

namespace SyveFen.Indicators.OtherIndicatorsSource
{
    public sealed class OpenInterestIndicator : Indicator
    {
        /// <summary>
        /// Running session total, used only in Session mode and reset to 0 when settings change.
        /// </summary>
        private double _currOI;
        private Instrument2 _calculator;
        /// <summary>
        /// True only while the bar being calculated opens a session; it is copied into
        /// IsStartOfLine.
        /// </summary>
        private bool startPoint;

        public OpenInterestIndicator(CandleCreator container, string instanceName, OpenInterestIndicatorSettings settings, Instrument2 calculator) : base(container, instanceName)
        {
            _calculator = calculator;

            Settings = settings.Clone();

            DataSerieses.Add(new DataSeries());
            // ByBar mode maps to enum value 0 and every other mode maps to 1.
            DataSerieses[0].VisualType = (Indicators.other.VisualMode)(settings.Mode == OpenInterestIndicatorSettings.OpenInterestMode.ByBar ? 0 : 1);
            DataSerieses[0].LineDashStyle = settings.Style;
            DataSerieses[0].Width = settings.width;
            // Series 1 is a constant zero baseline that neither reports a current value nor
            // affects scaling.
            DataSerieses.Add(new DataSeries());
            this.DataSerieses[1].VisualType = Indicators.other.VisualMode.Line;
            this.DataSerieses[1].ShowCurrentValue = false;
            this.DataSerieses[1].ScaleIt = false;
            ((OpenInterestIndicatorSettings)Settings).OnChange += delegate
            {
                OpenInterestIndicatorSettings oi = ((OpenInterestIndicatorSettings)Settings);

                // Cached extremes are cleared so the range is rebuilt from the recalculated
                // values.
                MaxMinValues.Clear();
                DataSerieses[0].VisualType = (Indicators.other.VisualMode)(oi.Mode == OpenInterestIndicatorSettings.OpenInterestMode.ByBar ? 0 : 1);
                DataSerieses[0].LineDashStyle = oi.Style;
                DataSerieses[0].Width = oi.width;
                _currOI = 0;
                Refresh();
            };
        }


        public override void CalculateBar(int barIndex)
        {
            try
            {
                if (barIndex >= Candles.Count)
                {
                    return;
                }

                OpenInterestIndicatorSettings settings = (OpenInterestIndicatorSettings)Settings;

                // A zero OI is treated as missing and copied from the previous candle, which
                // writes into the candle itself; bars 0 and 1 are never filled this way.
                if (Candles[barIndex].OI == 0)
                {
                    if(barIndex > 1)
                    Candles[barIndex].OI = Candles[barIndex - 1].OI;
                }

                int currOI = Candles[barIndex].OI;

                // Example: previous OI 1200 and current 1250 give a delta of 50; the delta stays 0
                // for bars 0 and 1.
                int deltaOI = 0;
                if(barIndex > 1)
                 deltaOI = currOI - Candles[barIndex - 1].OI;

                // A Limit of 0 disables clipping. Only the level is clipped (Limit 1000 turns 1250
                // into 1000), because deltaOI was already computed from the unclipped values.
                if (settings.Limit != 0)
                {
                    if (currOI > settings.Limit)
                        currOI = settings.Limit;
                    if (currOI < -settings.Limit)
                        currOI = -settings.Limit;
                }
                if (settings.Mode == OpenInterestIndicatorSettings.OpenInterestMode.Cumulative)
                {
                    this.DataSerieses[0].Values[barIndex] = new Value
                    {
                        value = currOI,
                        Color = ((OpenInterestIndicatorSettings)Settings).Color

                    };
                }
                else if (settings.Mode == OpenInterestIndicatorSettings.OpenInterestMode.ByBar)
                {
                    this.DataSerieses[0].Values[barIndex] = new Value
                    {
                        value = deltaOI,
                        Color = ((OpenInterestIndicatorSettings)Settings).Color

                    };
                }
                else if (settings.Mode == OpenInterestIndicatorSettings.OpenInterestMode.Session)
                {

                    // At a session boundary the total restarts from this bar's own delta instead
                    // of carrying over the previous session.
                    if (barIndex > 0 && _calculator.IsNewSession(Candles[barIndex-1].BeginTime, Candles[barIndex].BeginTime, true))
                    {
                        startPoint = true;
                        _currOI =deltaOI;

                    }
                    else
                    {
                        // The flag is cleared on the bar after the boundary, so only the boundary
                        // bar starts a new line segment.
                        if(startPoint)
                        { 
                            startPoint = false;
                        
                        }
                        // This reads the previous bar's plotted value, so bars must be calculated
                        // in ascending order. Example: 300 plus a delta of -20 gives 280.
                        _currOI = DataSerieses[0].GetValue(barIndex - 1).value + deltaOI;
                    }

                    this.DataSerieses[0].Values[barIndex] = new Value
                    {
                        value = _currOI,
                        Color = ((OpenInterestIndicatorSettings)Settings).Color,
                        IsStartOfLine = startPoint
                    };
                }


                DataSerieses[1].Values[barIndex] = new Value
                {
                    Color = System.Drawing.Color.Gray,
                    value = 0
                };
                CalculateMaxMin(barIndex);
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so this bar keeps whatever values it already
                // had.
                LoggerHelper.LogDebug(this, e.Message);
            }
        }

    }


    internal sealed class SessionColorIndicator : Indicator
    {
        /// <summary>
        /// The cloned settings; StartTime and EndTime are time-of-day offsets added to a date.
        /// </summary>
        private SessionColorSettings _currenrSessionTiming;
        public SessionColorIndicator(CandleCreator container,SessionColorSettings settings, ChartCore charts) : base(container, settings.ToString())
        {
            _charts = charts;

            Settings = settings.Clone();

         _currenrSessionTiming = (SessionColorSettings)Settings;
            _currenrSessionTiming.AreaColor = _currenrSessionTiming.AreaColor;
            ((SessionColorSettings)Settings).OnChange += delegate
            {
                // Dropping every session makes the next pass rebuild them from the first bar.
                _currentSession = null;
                lock (_sessions)
                    _sessions.Clear();
                Refresh();
            };

        }

        /// <summary>
        /// Newest session first, because new ones are inserted at index 0; Draw relies on this
        /// order.
        /// </summary>
        List<TimeRangeFilter> _sessions = new List<TimeRangeFilter>();
        private TimeRangeFilter _currentSession;
        private ChartCore _charts;

        public override void CalculateBar(int bar)
        {

            int utcOffset = 0;
            if (_charts.Data.Instrument != null)
            {
                utcOffset = _charts.Data.Instrument.TimeZoneOffset;
            }

            // Bar time is shifted by the instrument's hour offset, or left as is when there is no
            // instrument.
            DateTime time = Candles[bar].BeginTime.AddHours(utcOffset);

            if (_currentSession == null)
            {
                _currentSession = _NewSessionFromTime(time);
                lock (_sessions)
                    _sessions.Add(_currentSession);
            }

            // Bars earlier than the first session's start are ignored.
            if (time < _currentSession.StartTime)
            {
                return;
            }
            if (!_currentSession.TryIncludeBar(bar, time))
            {
                lock(_sessions)
                {
                    // For a same-day window such as 09:00–17:00 the next session starts on the
                    // next date. For an overnight window such as 22:00–06:00, the date of EndTime
                    // is already the next day, which yields 22:00 on that day.
                    if (_currenrSessionTiming.EndTime >= _currenrSessionTiming.StartTime)
                    {
                        _sessions.Insert(0, _NewSessionFromTime(_currentSession.StartTime.AddDays(1)));
                    }
                    else
                    {
                        _sessions.Insert(0, _NewSessionFromTime(_currentSession.EndTime));
                    }
                    _currentSession = _sessions[0];

                }
            }
        }
        public override void Draw(Graphics g, SyveFen.Indicators.other.IPanel p, ChartLayout tran, TimeAndSalesSettings vr)
        {
            lock (_sessions)
            {
                // Example: minTradeSize 99 and tickStep 50 give lastIndex 100 and firstIndex 49.
                int lastIndex = vr.minTradeSize + 1;
                double firstIndex = (lastIndex - vr.tickStep - 1);
                foreach (TimeRangeFilter s in _sessions)
                {
                    // Sessions that never received a bar keep both indices at -1 and are skipped.
                    if (s.LastIndex != -1 || s.FirstIndex != -1)
                    {
                        if (s.FirstIndex <= lastIndex)
                        {
                            // Because the list runs newest first, every session after this one
                            // ends even earlier, so the loop stops.
                            if (s.LastIndex < firstIndex)
                            {
                                break;
                            }
                            int x0 = tran.GetColumnCenter(s.FirstIndex, true);

                            // The right edge is the center of the column after the last bar,
                            // capped at offsetPoint.X.
                            int x1 = tran.GetColumnCenter(s.LastIndex + 1, true);
                            if (x1 > tran.offsetPoint.X)
                                x1 = tran.offsetPoint.X;
                            var r = new Rectangle(x0, 0, x1 - x0, tran.plotArea.Height);
                            g.FillRectangle(_currenrSessionTiming.FillBrush, r);

                        }

                    }
                }

            }
        }


        private TimeRangeFilter _NewSessionFromTime(DateTime time)
        {
            // Builds one window from the date part of time; when EndTime is before StartTime, the
            // end falls on the following day.
            if( _currenrSessionTiming.EndTime >= _currenrSessionTiming.StartTime)
            {
                return new TimeRangeFilter()
                {
                    StartTime = time.Date + _currenrSessionTiming.StartTime,
                    EndTime = time.Date + _currenrSessionTiming.EndTime,

                  };
            }
            return new TimeRangeFilter()
            {
                StartTime =   time.Date + _currenrSessionTiming.StartTime,
                EndTime = time.Date.AddDays(1) + _currenrSessionTiming.EndTime,
            };

        }

    }
}
