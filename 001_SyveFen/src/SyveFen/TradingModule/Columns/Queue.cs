/*
 * Draws a column that fills each row with the column background and writes one queue figure. Side
 * chooses whether that figure comes from the DOM's topBuyPrice field, its topSellPrice field or
 * the larger of the two. Draw ignores its price argument, so every row shows the same number. The
 * header button is a plain fill in ButtonColor. SettingsChanged reassigns properties to themselves
 * so the setters rebuild the brushes.
 */
namespace SyveFen.TradingModule.Columns
{
    using global::SyveFen;
    using System;
    using System.Drawing;
    using Properties;
    using OBVENO.Common.Localization;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
    using OBVENO.Types;
    using ColorHelper = OBVENO.Types.ColorHelper;

    
    /// <summary>
    /// Column that shows, per row, the volume still queued ahead of the own limit orders at that price.
    /// </summary>
    public class Queue : BaseColumn
    {


        private Color _buttonColor = Color.FromArgb(227, 227, 227);
        /// <summary>
        /// Null until the ButtonColor setter runs, so SettingsChanged must be called before
        /// DrawButton fills with it.
        /// </summary>
        private Brush _buttonBrush;
        private QueueVisualType _side = QueueVisualType.Both;


        [LocalizedDisplayName(typeof(Resources), "Color")]
        [LocalizedCategory(typeof(Resources), "Button")]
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


        /// <summary>
        /// Values start at 1, so a Side of 0 matches no branch in Draw and the row is left without
        /// text.
        /// </summary>
        public enum QueueVisualType
        {
            Bid = 1,
            Offer = 2,
            Both = 3
        }

        /// <summary>
        /// Hidden from the property grid; the setter calls SetVisualName before raising the change
        /// notification.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public QueueVisualType Side
        {
            get
            {
                return _side;
            }

            set
            {
                _side = value;
                SetVisualName();
                OnPropertyChanged("Side");
            }
        }

        public Queue()
        {
        }


        public override void Draw(Graphics g, decimal price, int x, int y)
        {
            Rectangle buyRectangle = new Rectangle(x, y, Width - 1, Dombox.Settings.RowHeight - 1);
            Brush backBrush = ColumnBrush;

            g.FillRectangle(backBrush, buyRectangle);
            decimal vol = 0;
            if (Side == QueueVisualType.Bid)
            {
                vol = Dombox.topBuyPrice;
            }

            if (Side == QueueVisualType.Offer)
            {
                vol = Dombox.topSellPrice;
            }

            if (Side == QueueVisualType.Both)
            {
                // Both shows the larger of the two queues without saying which side it came from.
                vol = Math.Max(Dombox.topBuyPrice, Dombox.topSellPrice);
            }

            // Zero or negative figures leave the row blank; the number uses the current culture's
            // default format.
            if (vol > 0)
            {
                g.DrawString(vol.ToString(), _font, TextBrush, buyRectangle, ColorHelper.StringCenterFormat);
            }
        }

        public override void DrawButton(Graphics g, int x, int y, int height)
        {
            Rectangle pnlRectangle = new Rectangle(x, y, Width - 1, height);
            Brush pnlBrush = _buttonBrush;
            g.FillRectangle(pnlBrush, pnlRectangle);
        }

        /// <summary>
        /// Self-assignment makes each setter rebuild its brush from the stored color.
        /// </summary>
        public override void SettingsChanged()
        {
            HeaderColor = HeaderColor;
            HeaderFontColor = HeaderFontColor;
            ButtonColor = ButtonColor;
            ColumnColor = ColumnColor;
            FontColor = FontColor;
            ColumnColor = ColumnColor;
        }

        public override string ToString()
        {
            return Resources.Queue;
        }
   }
}
