/*
 * Adapts a single Indicator to the IPanel contract and carries its persisted layout in
 * PanelSettings. Appearance queries, drawing, max/min lookup and height are forwarded to the
 * wrapped Indicator and its Settings. CashMinValue, CashMaxValue, ChartPoint and ChartRectangle
 * must be set before the value-to-pixel conversions are used, since those methods derive
 * everything from them. Several multi-indicator members are empty or return fixed values, and
 * IsSupportedMultiIndicators reports false.
 */
using OBVENO.Common.Logging;
using OBVENO.Indicators;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SyveFen.Indicators.other
{
    [Serializable]
    public sealed class PanelSettings
    {
        public bool IsNew;

        public object Settings;

        public List<string> SerializedIndicators = new List<string>();

        public IndicatorsParameters.BaseIndicatorSettings OldSettings;

        public int Height = 60;
    }

    public class Panel : IPanel
    {
        public Indicator Indicator;

        private bool _showLegend = true;

        private bool _showDigits = true;

        private bool _isEmpty;

        /// <summary>
        /// Backing event for the explicitly implemented IPanel.OnChangingPanel, whose add and
        /// remove accessors forward here.
        /// </summary>
        private event Action<OBVENO.Indicators.Indicator> OnChangingPanel;

        event Action<OBVENO.Indicators.Indicator> IPanel.OnChangingPanel
        {
            add
            {
                this.OnChangingPanel += value;
            }
            remove
            {
                this.OnChangingPanel -= value;
            }
        }

        public double CashMaxValue
        {
            get;
            set;
        }

        public double CashMinValue
        {
            get;
            set;
        }

        public Point ChartPoint
        {
            get;
            set;
        }

        public Rectangle ChartRectangle
        {
            get;
            set;
        }

        public Rectangle CloseRectangle
        {
            get;
            set;
        }

        public bool OverlayOnPrice
        {
            get;
            set;
        }

        public bool CustomDrawing
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the format of the first data series and falls back to fixed-point with four
        /// decimals when there is no indicator or no series.
        /// </summary>
        public string StringFormat
        {
            get
            {
                if (this.Indicator != null && this.Indicator.DataSerieses.Count != 0)
                {
                    return this.Indicator.DataSerieses[0].StringFormat;
                }
                return "{0:F4}";
            }
        }

        /// <summary>
        /// Stored in the indicator's settings rather than in the panel, so it needs a non-null
        /// Indicator.
        /// </summary>
        public int Height
        {
            get
            {
                return this.Indicator.Settings.Height;
            }
            set
            {
                this.Indicator.Settings.Height = value;
            }
        }

        /// <summary>
        /// True when at least one series is drawn outside the price area and is not hidden.
        /// </summary>
        public bool IsVisibleAtBottomPanels
        {
            get
            {
                return this.Indicator.DataSerieses.Count((DataSeries el) => !el.OverlayOnPrice && el.VisualType != VisualMode.Hide) > 0;
            }
        }

        /// <summary>
        /// The stored flag, a panel that is not overlaid on price and the indicator's own legend
        /// setting must all hold. Even then a legend is shown only if some series is visible in the
        /// bottom panels.
        /// </summary>
        public bool ShowLegend
        {
            get
            {
                if (this._showLegend && !this.OverlayOnPrice && this.Indicator.Settings._showLegend)
                {
                    return this.IsVisibleAtBottomPanels;
                }
                return false;
            }
            set
            {
                this._showLegend = value;
            }
        }

        public bool ShowDigits
        {
            get
            {
                return this._showDigits;
            }
            set
            {
                this._showDigits = value;
            }
        }

        /// <summary>
        /// Maps a value linearly so that CashMinValue sits at the rectangle's bottom and
        /// CashMaxValue at its top. Example: min 0, max 100, ChartPoint.Y 50, height 200 and value
        /// 25 give 50 + 200 - 25*200/100 = 200. A range under 1E-06 returns 0. Values outside the
        /// range are not clamped.
        /// </summary>
        public int GetYByValue(double value)
        {
            double size = this.CashMaxValue - this.CashMinValue;
            if (Math.Abs(size) < 1E-06)
            {
                return 0;
            }
            double D = value - this.CashMinValue;
            return Convert.ToInt32((double)this.ChartPoint.Y + (double)this.ChartRectangle.Height - D * (double)this.ChartRectangle.Height / size);
        }

        public Point Point
        {
            get;
            set;
        }

        public Rectangle Rectangle
        {
            get;
            set;
        }

        /// <summary>
        /// Converts a value span to pixels at the current scale, for example range 10 with span 100
        /// and height 200 gives 20. It returns 0 only when the span is exactly zero.
        /// </summary>
        public double GetHeightByRange(double range)
        {
            double size = this.CashMaxValue - this.CashMinValue;
            if (size == 0.0)
            {
                return 0.0;
            }
            return range * (double)this.ChartRectangle.Height / size;
        }

        /// <summary>
        /// Inverse of GetYByValue, clamped so rows above the rectangle give the maximum and rows
        /// below give the minimum. Example: Y 50, height 200, min 0, max 100 and y = 200 give D =
        /// 50, then 50 / (200/100) = 25. With a zero span the divisor becomes infinite, so inner
        /// rows return CashMinValue.
        /// </summary>
        public double GetValueByY(int y)
        {
            if (y <= this.ChartPoint.Y)
            {
                return this.CashMaxValue;
            }
            if (y >= this.ChartPoint.Y + this.ChartRectangle.Height)
            {
                return this.CashMinValue;
            }
            double size = this.CashMaxValue - this.CashMinValue;
            double D = (double)(-y) + (double)this.ChartPoint.Y + (double)this.ChartRectangle.Height;
            double DY = D / ((double)this.ChartRectangle.Height / size);
            return DY + this.CashMinValue;
        }

        public void Delete()
        {
            this.Indicator.Delete();
        }

        /// <summary>
        /// The panel argument is ignored and this panel is passed instead. Exceptions from the
        /// indicator are logged, so one failing indicator does not break the caller's paint pass.
        /// </summary>
        public void Draw(Graphics g, IPanel panel, ChartLayout coordinates, TimeAndSalesSettings parameters)
        {
            try
            {
                this.Indicator.Draw(g, this, coordinates, parameters);
            }
            catch (Exception exception)
            {
                LoggerHelper.LogError(this, string.Empty, exception);
            }
        }

        public void DrawObjects(Graphics g, ChartLayout coordinates, TimeAndSalesSettings parameters)
        {
        }

        public bool OnTopOfPrice
        {
            get
            {
                return this.Indicator.OnTopOfPrice;
            }
        }

        public Dictionary<string, LabelStyle> Labels
        {
            get
            {
                return this.Indicator.Labels;
            }
        }

        public MaxMin GetMaxMin(int i)
        {
            return this.Indicator.GetMaxMin(i);
        }

        /// <summary>
        /// Name and State are joined with no separator.
        /// </summary>
        public string Legend
        {
            get
            {
                return this.Indicator.Name + this.Indicator.State;
            }
        }

        public List<DataSeries> OldSeries
        {
            get
            {
                return this.Indicator.DataSerieses;
            }
        }

        public bool UseScale
        {
            get
            {
                return this.Indicator.UseScale;
            }
        }

        /// <summary>
        /// Returns a new empty list on every call. The indicator's series are exposed through
        /// OldSeries.
        /// </summary>
        public List<IDataSeries> DataSeries
        {
            get
            {
                return new List<IDataSeries>();
            }
        }

        public Dictionary<IDataSeries, List<Point>> Points
        {
            get;
            set;
        } = new Dictionary<IDataSeries, List<Point>>();


        public List<LineSeries> LineSeries
        {
            get
            {
                return new List<LineSeries>();
            }
        }

        public bool IsSupportedMultiIndicators => false;

        public void AddIndicator(OBVENO.Indicators.Indicator indicator)
        {
        }

        /// <summary>
        /// Matches by reference against the indicator's settings object. A match only sets the
        /// empty flag, and Indicator is kept.
        /// </summary>
        public bool RemoveIndicator(object indicator)
        {
            if ((object)this.Indicator.Settings == indicator)
            {
                this._isEmpty = true;
                return true;
            }
            return false;
        }

        public bool IsEmpty
        {
            get
            {
                return this._isEmpty;
            }
        }

        /// <summary>
        /// Always holds exactly one entry, the indicator's settings.
        /// </summary>
        public List<object> GetListOfObjects
        {
            get
            {
                return new List<object>
                {
                    this.Indicator.Settings
                };
            }
        }

        public string Id
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public void RemovePanelId(string panelId)
        {
        }

        public bool MoveIndicator(object indicator, bool moveUp)
        {
            return false;
        }

        /// <summary>
        /// Uses the same reference test as RemoveIndicator.
        /// </summary>
        public bool ContainsIndicator(object indicator)
        {
            return (object)this.Indicator.Settings == indicator;
        }

        /// <summary>
        /// Returns settings carrying the live indicator settings object in OldSettings.
        /// SerializedIndicators stays empty.
        /// </summary>
        public PanelSettings GetSettings()
        {
            PanelSettings panelSettings = new PanelSettings();
            panelSettings.IsNew = false;
            panelSettings.OldSettings = this.Indicator.Settings;
            return panelSettings;
        }

        public bool IsNewVersion => false;

        public override string ToString()
        {
            return this.Indicator.Name;
        }
    }
}
