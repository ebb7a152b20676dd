/*
 * Defines what a column inside a DomControl must do: it is initialised with that control, paints
 * its header, a cell for each given price and a button, and reacts to mouse input, trade ticks,
 * market depth, best bid/ask updates, instrument changes and a timer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using OBVENO.Types;

namespace SyveFen.TradingModule.Columns
{
    public interface IColumn : INotifyPropertyChanged
    {
        void Init(DomControl domBox);
        int Width { get; set; }

        void DrawHeader(Graphics g, int x, int y);
        void Draw(Graphics g, decimal price, int x, int y);
        void DrawButton(Graphics g, int x, int y, int height);
        void SettingsChanged();

        void MouseMove(MouseEventArgs e);
        void MouseClick(MouseEventArgs e);
        void MouseDoubleClick(MouseEventArgs e);
        void MouseDown(MouseEventArgs e);
        void MouseUp(MouseEventArgs e);

        string VisualName { get; set; }
        void NewTrades(List<Tick> ticks);
        void MarketDepthChanged(IEnumerable<OBVENOMarketDepthEventArgs> obj);
        void BestBidAskUpdates(OBVENOMarketDepthEventArgs obj);

        void OnChangeInstrument();
        void OnMouseLeave();
        void OnTimer();
    }
    /// <summary>
    /// Choices for how a value is expressed: money, percent, ticks, or none.
    /// </summary>
    public enum PnlType
    {
        Money,
        Percent,
        Ticks,
        None
    }
}
