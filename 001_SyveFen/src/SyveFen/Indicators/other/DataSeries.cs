/*
 * Holds one plotted series of an indicator: per-bar Value objects addressed by bar index, the
 * screen points computed for them, and display settings. Values grows on demand when a higher
 * index is read or written. Points splits the pixel coordinates into separate line pieces, while
 * AllPoints keeps the same points in one flat list.
 */
using OBVENO.Common.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SyveFen.Indicators.other
{
    public class DataSeries
    {
        public int Width = 1;

        public double MaximumValue;

        public bool ScaleIt = true;

        public bool ShowCurrentValue = true;

        public bool OverlayOnPrice;

        public List<List<Point>> Points = new List<List<Point>>();

        public List<Point> AllPoints = new List<Point>();

        public List<Value> Values = new List<Value>();

        public VisualMode VisualType;

        public DashStyle LineDashStyle;

        private int _digits = 4;

        /// <summary>
        /// Starts as fixed-point with four decimals, matching the initial _digits. Assigning Digits
        /// replaces it with a custom pattern instead.
        /// </summary>
        public string StringFormat = "{0:F" + 4 + "}";

        public int Digits
        {
            get
            {
                return this._digits;
            }
            // Traced: Digits = 3 builds "#", adds two more to get "###", and stores "{0:###0}".
            // Zero or negative values skip the loop and give "{0:#0}".
            set
            {
                string format = "#";
                this._digits = value;
                for (int i = 0; i < this._digits - 1; i++)
                {
                    format += "#";
                }
                this.StringFormat = "{0:" + format + "0}";
            }
        }

        /// <summary>
        /// Pads Values with fresh entries until index i exists, so Count 2 and i = 4 adds indices
        /// 2, 3 and 4. HighLow and Candle series get a PriceBar attached to each padded entry. A
        /// negative index throws inside the try. That exception is logged and a new Value is
        /// returned that is not stored in Values.
        /// </summary>
        public Value GetValue(int i)
        {
            Value val;
            try
            {
                while (i > this.Values.Count - 1)
                {
                    val = new Value();
                    if (this.VisualType == VisualMode.HighLow || this.VisualType == VisualMode.Candle)
                    {
                        val.AdditionalObj = new PriceBar();
                    }
                    this.Values.Add(val);
                }
                val = this.Values[i];
            }
            catch (Exception exception)
            {
                LoggerHelper.LogDebug(this, exception.Message, new object[0]);
                val = new Value();
            }
            return val;
        }

        /// <summary>
        /// Padding here adds plain Values without a PriceBar, even for HighLow or Candle series.
        /// The slot at i is then overwritten. A negative index is logged and nothing is stored.
        /// </summary>
        public void SetValue(Value val, int i)
        {
            try
            {
                while (i > this.Values.Count - 1)
                {
                    this.Values.Add(new Value());
                }
                this.Values[i] = val;
            }
            catch (Exception exception)
            {
                LoggerHelper.LogDebug(this, exception.Message, new object[0]);
            }
        }

        /// <summary>
        /// Appends to the last line piece, creating the first piece when none exists, and also
        /// records the point in AllPoints.
        /// </summary>
        public void AddPoint(Point p)
        {
            if (this.Points.Count == 0)
            {
                this.Points.Add(new List<Point>());
            }
            this.Points[this.Points.Count - 1].Add(p);
            this.AllPoints.Add(p);
        }

        public void ClearPoints()
        {
            this.Points.Clear();
            this.AllPoints.Clear();
        }

        /// <summary>
        /// Starts a new line piece, so the next AddPoint is not joined to the previous points.
        /// </summary>
        public void AddPointsSeries()
        {
            this.Points.Add(new List<Point>());
        }
    }
}
