/*
 * Draws the price ladder column of a DOM. Each row gets a price string on a background chosen by
 * successive overrides. The header is a button showing the position's unrealized PnL in a display
 * mode that a click cycles, and a double click asks to flatten the position. Color properties
 * convert between WPF and GDI+ colors and rebuild cached brushes in their setters. SettingsChanged
 * reassigns the properties to themselves so those brushes exist before drawing. DrawButton records
 * the button rectangle that the mouse handlers hit-test against.
 */
namespace SyveFen.TradingModule.Columns
{
    using global::SyveFen;
    using global::SyveFen.Properties;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Globalization;
    using System.Runtime.Serialization;
    using OBVENO.Common.Localization;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
    using OBVENO.DataFeedsCore;
    using OBVENO.Types;
    using ColorHelper = OBVENO.Types.ColorHelper;

    public class PriceColumn : BaseColumn
    {
        private Color _currentPriceBackColor = Color.Yellow;
        /// <summary>
        /// Brush fields other than _currentDayBrush start null and are built only by the color
        /// setters, so SettingsChanged (or setting each color) has to run before Draw or DrawButton
        /// fills with them.
        /// </summary>
        private Brush _avgPriceBrush;
        private Brush _currentPriceBrush;
        private Color _avgPriceColor = Color.FromArgb(222, 184, 135);
        private Color _buttonColor = Color.Black;
        /// <summary>
        /// Button area from the latest DrawButton call; MouseClick and MouseDoubleClick test the
        /// mouse position against it.
        /// </summary>
        private Rectangle _changePnLRectangle;
        /// <summary>
        /// Display mode of the PnL button; it starts at the enum's zero value, is changed only by
        /// MouseClick and is not exposed as a property.
        /// </summary>
        private PnlType _pnlType;
        private Brush _buttonBrush;
        /// <summary>
        /// Font for the PnL button text, exposed as ButtonFont; DrawButton reads this field
        /// directly, so a new font shows on the next draw.
        /// </summary>
        private Font _buttonTop = new Font("Arial", 8, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
        private Brush _positivePnlBrush;
        private Brush _negativePnlBrush;
        private bool _showLastTrade;

        private Color _positivePnL = Color.Lime;

        private Color _negativePnL = Color.Red;
        private Color _currentDayColor = Color.Gray;

        private bool _showCurrentDay;

        /// <summary>
        /// The only brush with a non-null starting value, which matters because SettingsChanged
        /// does not reassign CurrentDayBackGround.
        /// </summary>
        private Brush _currentDayBrush = Brushes.Gray;

        public PriceColumn()
        {
        }
        
        /// <summary>
        /// Each color property exposes a WPF color over a stored GDI+ color; the setter converts
        /// it, rebuilds the matching brush, then raises the change notification.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "CommonSettings"),  LocalizedDisplayName(typeof(Resources), "LastTradeColor")]
        public System.Windows.Media.Color CurrentPriceBackColor
        {
            get
            {
                return _currentPriceBackColor.To();
            }

            set
            {
                _currentPriceBackColor = value.To();
                _currentPriceBrush = new SolidBrush(_currentPriceBackColor);
                OnPropertyChanged("CurrentPriceBackColor");
            }
        }

        [LocalizedDisplayName(typeof(Resources), "AvgpriceColor"), DataMember]
        [LocalizedCategory(typeof(Resources), "CommonSettings")]
        public System.Windows.Media.Color AvgPriceColor
        {
            get
            {
                return _avgPriceColor.To();
            }

            set
            {
                _avgPriceColor = value.To();
                _avgPriceBrush = new SolidBrush(_avgPriceColor);
                OnPropertyChanged("AvgPriceColor");
            }
        }


        [LocalizedCategory(typeof(Resources), "PnLSection")]
        [LocalizedDisplayName(typeof(Resources), "BackGround")]
        [PropertyOrder(10)]
        public System.Windows.Media.Color ButtonColor
        {
            get
            {
                return _buttonColor.To();
            }

            set
            {
                _buttonColor = value.To();
                _buttonBrush = new SolidBrush(_buttonColor);
                OnPropertyChanged("ButtonColor");
            }
        }


        [LocalizedDisplayName(typeof(Resources), "PositivePnl")]
        [LocalizedCategory(typeof(Resources), "PnLSection")]
        [PropertyOrder(20)]
        public System.Windows.Media.Color PositivePnl
        {
            get
            {
                return _positivePnL.To();
            }

            set
            {
                _positivePnL = value.To();
                _positivePnlBrush = new SolidBrush(_positivePnL);
                OnPropertyChanged("PositivePnl");
            }
        }

        [LocalizedCategory(typeof(Resources), "PnLSection")]
        [PropertyOrder(20)]
        [LocalizedDisplayName(typeof(Resources), "NegativePnl")]
        public System.Windows.Media.Color NegativePnl
        {
            get
            {
                return _negativePnL.To();
            }

            set
            {
                _negativePnL = value.To();
                _negativePnlBrush = new SolidBrush(_negativePnL);
                OnPropertyChanged("NegativePnl");
            }
        }


        [LocalizedCategory(typeof(Resources), "PnLSection")]
        [Editor(typeof(ChartWindows.FontEditor),typeof(UITypeEditor))]
        [LocalizedDisplayName(typeof(Resources), "Font")]
        [PropertyOrder(30)]
        public Font ButtonFont
        {
            get { return _buttonTop; }
            set
            {
                _buttonTop = value;
                OnPropertyChanged("ButtonFont");
            }
        }
        [PropertyOrder(5)]
        [LocalizedCategory(typeof(Resources), "CommonSettings")]
        [LocalizedDisplayName(typeof(Resources), "ShowLastTrade")]
        public bool ShowLastTrade
        {
            get { return _showLastTrade; }
            set
            {
                _showLastTrade = value;
                OnPropertyChanged("ShowLastTrade");
            }
        }


        [LocalizedCategory(typeof(Resources), "CommonSettings")]
        [LocalizedDisplayName(typeof(Resources), "CurrentDayBackGround")]
        [PropertyOrder(122)]
        public System.Windows.Media.Color CurrentDayBackGround
        {
            get
            {
                return _currentDayColor.To();
            }

            set
            {
                _currentDayColor = value.To();
                _currentDayBrush = new SolidBrush(_currentDayColor);
                OnPropertyChanged("CurrentDayBackGround");
            }
        }


        /// <summary>
        /// When enabled, Draw fills rows whose price lies within the DOM's low–high range with
        /// CurrentDayBackGround, unless a later check overrides it.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "CommonSettings")]
        [LocalizedDisplayName(typeof(Resources), "ShowCurrentDay")]
        [PropertyOrder(121)]
        public bool ShowCurrentDay
        {
            get { return _showCurrentDay; }
            set
            {
                _showCurrentDay = value;
                OnPropertyChanged("ShowCurrentDay");
            }
        }
       
        /// <summary>
        /// Chooses the fading highlight for the last-trade row instead of the plain
        /// CurrentPriceBackColor fill; it starts false.
        /// </summary>
        bool UseFade;

        /// <summary>
        /// Overrides apply in this order, so later checks win: column color, then current-day
        /// range, then last-trade price, then the average position price, which beats all others.
        /// </summary>
        public override void Draw(Graphics g, decimal price, int x, int y)
        {
            string all = string.Empty;
            Rectangle pr = new Rectangle(x, y, Width - 1, Dombox.Settings.RowHeight - 1);
            Brush prCh = ColumnBrush;
            if (_showCurrentDay)
            {
    
               // Both bounds are inclusive: with high 1005 and low 1000, rows 1000 through 1005
               // get the current-day fill.
               if (price<= Dombox.GetHighPrice() && price >= Dombox.GetLowPrice())
               {
                   
                      prCh = _currentDayBrush;

               }
           }

            
            string ch = Dombox.FormatPrice(price);
            
            // lastTick.Print.Price is multiplied by TickSize, so it is held in ticks: with
            // TickSize 0.25 and Print.Price 4012 the last-trade row is 1003.00.
            if (price == ((decimal)Dombox.lastTick.Print.Price * Dombox.TickSize))
            {
                // A zero price is excluded, so an empty last tick does not highlight the zero row.
                if (price != 0)
                {
                    if (!UseFade)
                        prCh = _currentPriceBrush;
                    else
                    {
                        // pl is the time since the trade as a fraction of 3 seconds: 0 at once,
                        // 0.5 after 1500 ms, 1 after 3000 ms, still growing after that.
                        // BlendColors then mixes the highlight color with fotre, a 0.7 mix of
                        // column and highlight colors, at ratio pl. A new brush is built on each
                        // draw.
                        double cr = (DateTime.Now - Dombox.lastTick.Time).TotalMilliseconds;
                        double pl = cr / 3000;
                        Color fotre = Dombox.BlendColors(_columnColor, _currentPriceBackColor, 0.7);
                        prCh = new SolidBrush(Dombox.BlendColors(fotre, _currentPriceBackColor, pl));
                    }

                    if (_showLastTrade)
                    {
                        // The volume uses the invariant culture and is added only on the
                        // last-trade row.
                        all = " (" + Dombox.lastTick.Print.Volume.ToString(CultureInfo.InvariantCulture) + ")";
                    }

                }
            }


            
            // The average price is rounded to the tick grid before comparing, and a non-zero
            // position volume is required, so a flat position never marks a row.
            if (price == Dombox.RoundToTick(Dombox.Position.AveragePrice) && price != 0 && Dombox.Position.Volume != 0)
            {
                prCh = _avgPriceBrush;
            }

            g.FillRectangle(prCh, pr);

            // Sell puts the volume before the price and other directions put it after: 1003.00
            // with volume 5 gives " (5)1003.00" or "1003.00 (5)". On other rows all is empty, so
            // the direction changes nothing.
            string vall = Dombox.lastTick.Direction == TradeDirection.Sell ? all + ch : ch + all;
            g.DrawString(vall , _font, TextBrush, pr, ColorHelper.StringCenterFormat);
        }

        /// <summary>
        /// With no open position the text stays "PnL" in the column brush. Otherwise _pnlType picks
        /// the text and the sign of the unrealized PnL picks its color.
        /// </summary>
        public override void DrawButton(Graphics g, int x, int y, int height)
        {
            _changePnLRectangle = new Rectangle(x, y, Width - 1, height);
            string drawingPnlText = "PnL";
            Brush pnlBrush = ColumnBrush;
            if (Dombox.Position.Volume != 0)
            {
                if (_pnlType == PnlType.Money)
                {
                    // Money mode uses the current culture's number format, while the ticks and
                    // percent modes use the invariant culture.
                    drawingPnlText = "$ " + Dombox.Position.UnrealizedPnL.ToString("N");
                }

                if (_pnlType == PnlType.Ticks)
                {
                    // Divides PnL by the value of one tick across the whole position: PnL 50 with
                    // volume -2 and tick cost 12.5 gives 50 / 25 = 2.00.
                    drawingPnlText =
                        (Dombox.Position.UnrealizedPnL / (Math.Abs(Dombox.Position.Volume) * Dombox.Host.GetTickCost())).ToString("N", CultureInfo.InvariantCulture);
                }

                // With a zero balance this is skipped and the text stays "PnL"; otherwise PnL 150
                // on a balance of 10000 shows 1.50%.
                if (_pnlType == PnlType.Percent && Dombox.Position.Portfolio.Balance != 0)
                {
                    decimal test = Dombox.Position.UnrealizedPnL*100/Dombox.Position.Portfolio.Balance;
                    drawingPnlText = test.ToString("N", CultureInfo.InvariantCulture) + "%";
                }


                if (_pnlType == PnlType.None)
                {
                    drawingPnlText = string.Empty;
                }


                // A PnL of exactly zero keeps the column brush for the text.
                if (Dombox.Position.UnrealizedPnL > 0)
                {
                    
                    pnlBrush = _positivePnlBrush;
                
                }

                if (Dombox.Position.UnrealizedPnL < 0)
                {
                    pnlBrush = _negativePnlBrush;
                    
                }

            }

            g.FillRectangle(_buttonBrush, _changePnLRectangle);
            g.DrawString(drawingPnlText, _buttonTop, pnlBrush, _changePnLRectangle, ColorHelper.StringCenterFormat);
        }

        /// <summary>
        /// Each color property is assigned to itself so its setter rebuilds the brush from the
        /// stored color. CurrentDayBackGround is not included, so its brush stays whatever was last
        /// built.
        /// </summary>
        public override void SettingsChanged()
        {
            HeaderColor = HeaderColor;
            HeaderFontColor = HeaderFontColor;
            ColumnColor = ColumnColor;
            FontColor = FontColor;
            CurrentPriceBackColor = CurrentPriceBackColor;
            AvgPriceColor = AvgPriceColor;
            NegativePnl = NegativePnl;
            PositivePnl = PositivePnl;
            ButtonColor = ButtonColor;
        }

        /// <summary>
        /// Clicks on the button step the mode through the integer values 0, 1, 2, 3 and back to 0,
        /// cast to PnlType.
        /// </summary>
        public override void MouseClick(System.Windows.Forms.MouseEventArgs e)
        {
            if (Dombox.IsMouseInRectangle(_changePnLRectangle, e))
            {
                int x = (int) _pnlType;
                x++;
                if (x > 3)
                    x = 0;
                _pnlType = (PnlType) x;
            }
    
        }

        /// <summary>
        /// Before the first DrawButton the rectangle is empty at X 0 with width 0, so only a click
        /// at X 0 would match.
        /// </summary>
        public override void MouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
        {
            // Only the X range of the button is tested, so a double click at any height within the
            // column's width closes the position (after confirmation).
            if (this._changePnLRectangle.X <= e.X && this._changePnLRectangle.X + _changePnLRectangle.Width >= e.X)
            {
                Dombox.ConfirmFlattenPosition();
            }
        }

        /// <summary>
        /// Returns the localized resource text as the column's display name.
        /// </summary>
        public override string ToString()
        {
            return Resources.Price;
        }
    }
}
