/*
 * Builds time-based candles from a stream of ticks. A new candle opens when a tick reaches the
 * current candle's end time or, for the daily frame, when IsNewDay reports a new day. All candle
 * work happens under one lock, so concurrent AddTick calls run one at a time.
 */
namespace SyveFen
{
    using System;
    using OBVENO.DataFeedsCore;
    using OBVENO.Types;
    using ChartWindows;

    public class TimeFrameCandleCreator : CandleCreator
    {
        public TF TimeFrame = TF.M5;
        public DateTime EndTime = DateTime.Now;
        private readonly object lockObject = new object();

        public TimeFrameCandleCreator(TF tf, decimal ticksize, Instrument2 sessionManager)
            : base(ticksize, sessionManager)
        {
            TimeFrame = tf;
        }

        /// <summary>
        /// Becomes true once the first tick has seeded EndTime, so later ticks skip that setup.
        /// </summary>
        bool ender;

        public override void AddTick(Tick t)
        {
            lock (lockObject)
            {
                if (!ender)
                {
                    // With no candles yet, the first tick creates one at its floored time. If
                    // Floor maps 10:02 to 10:00 and (int)TimeFrame is 5, EndTime becomes 10:05,
                    // and the same tick then falls through to the check below.
                    if (RawCandles.Count == 0)
                    {
                        AddCandle(new Candle(SettingsStorage.Floor(t.Time, TimeFrame)));
                        RawCandles[RawCandles.Count - 1].Open = t.Print.Price;
                        var dt = RawCandles[RawCandles.Count - 1].BeginTime;
                        EndTime = dt.AddMinutes((int)TimeFrame);
                    }
                    else
                    {
                        EndTime = RawCandles[RawCandles.Count - 1].BeginTime.AddMinutes((int)TimeFrame);
                    }

                    ender = true;
                }

                // && binds tighter than ||, so EndTime decides only for non-daily frames and the
                // day check decides only for TF.Day.
                var endTimeTrigger = TimeFrame != TF.Day && t.Time >= EndTime ||
                                     TimeFrame == TF.Day &&
                                     IsNewDay(RawCandles[RawCandles.Count - 1].LastTime, t.Time, true);
                if (endTimeTrigger)
                {
                    // After a gap, the new tick gets a single candle at its own floored time; no
                    // empty candles are added for the skipped periods.
                    AddCandle(new Candle(SettingsStorage.Floor(t.Time, TimeFrame)));

                    RawCandles[RawCandles.Count - 1].Open =
                        RawCandles[RawCandles.Count - 1].Close =
                            RawCandles[RawCandles.Count - 1].High =
                                RawCandles[RawCandles.Count - 1].Low = t.Print.Price;
                    EndTime = RawCandles[RawCandles.Count - 1].BeginTime.AddMinutes((int)TimeFrame);
                    RawCandles[RawCandles.Count - 1].CalculateTick(t);
                    // A new candle is reported through UpdateLastCandle, while a change to the
                    // current candle goes through ChangeLastCandle.
                    UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
                }
                else
                {
                    RawCandles[RawCandles.Count - 1].CalculateTick(t);
                    ChangeLastCandle(RawCandles[RawCandles.Count - 1]);
                }
            }
        }
    }
}
