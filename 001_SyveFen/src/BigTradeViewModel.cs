/*
 * Holds display data for one BigTrade in two shapes: BigTradeViewModel, which uses WPF brushes and
 * raises change notifications, and BigTradeRow, which uses System.Drawing brushes and builds its
 * time string on demand. When a trade is given, both constructors copy the trade's market name
 * into a string property. Every other value is left for the caller to fill in through setters. Of
 * the view model's properties, only Opacity raises PropertyChanged, so values set on the others
 * after binding are not announced to listeners.
 */
using System;
using System.Drawing;

using OBVENO.Types;

internal sealed class BigTradeViewModel : System.ComponentModel.INotifyPropertyChanged
{
    #region Fields

    /// <summary>
    /// The trade this model was built from. It may be null, in which case MM stays unset.
    /// </summary>
    private BigTrade parent;
    private int id;
    private string time;
    private string mm;
    private string price;
    private string volume;
    private string updown;
    private string bid;
    private string ask;
    private string sizes;
    private string avg;
    private System.Windows.Media.Brush background = System.Windows.Media.Brushes.Gray;
    private System.Windows.Media.Brush foreground = System.Windows.Media.Brushes.Gray;
    private double opacity;
    private int oi;
    private int doi;

    #endregion

    public BigTradeViewModel(BigTrade item)
    {
        this.Parent = item;

        if (item != null)
        {
            // Market.Name() is read once here, so later changes to the trade's market do not reach
            // MM.
            this.MM = item.Market.Name();
        }

        // Going through the property rather than the field raises PropertyChanged. During
        // construction no handler can be attached yet, so this only stores 1.0.
        this.Opacity = 1.0;
    }

    public BigTrade Parent { get => this.parent; private set => this.parent = value; }
    public int ID { get => this.id; set => this.id = value; }
    public string Time { get => this.time; set => this.time = value; }
    public string MM { get => this.mm; set => this.mm = value; }
    public string Price { get => this.price; set => this.price = value; }
    public string Volume { get => this.volume; set => this.volume = value; }
    public string UpDown { get => this.updown; set => this.updown = value; }
    public string Bid { get => this.bid; set => this.bid = value; }
    public string Ask { get => this.ask; set => this.ask = value; }
    public string Sizes { get => this.sizes; set => this.sizes = value; }
    public string Avg { get => this.avg; set => this.avg = value; }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    public int OpenInterest { get => this.oi; set => this.oi = value; }

    public int OpenInterestDelta { get => this.doi; set => this.doi = value; }

    public System.Windows.Media.Brush Background { get => this.background; set => this.background = value; }
    public System.Windows.Media.Brush Foreground { get => this.foreground; set => this.foreground = value; }

    public double Opacity
    {
        get => this.opacity;
        set
        {
            // Stores the value first and then notifies listeners, using a property name taken from
            // ResourceStrings.
            this.opacity = value; this.OnPropertyChanged(ResourceStrings.LookupString(-1879498156));
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        // The delegate is copied to a local first. A handler removed on another thread between the
        // null check and the call therefore cannot leave a null to invoke.
        var handler = this.PropertyChanged;
        if (handler != null)
        {
#pragma warning disable CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate (possibly because of nullability attributes).
            handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
#pragma warning restore CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate (possibly because of nullability attributes).
        }
    }
}

/// <summary>
/// Row shape of a big trade for System.Drawing based grids. Unlike the view model, it raises no
/// change events, so readers must poll its properties.
/// </summary>
public sealed class BigTradeRow
{
    public BigTrade BigTrade;
    public ChartWindows.Instrument2 Instrument;
    /// <summary>
    /// A public field kept apart from the trade time stored through SetTradeTime. The Time property
    /// reads only the latter.
    /// </summary>
    public DateTime TradeTime;
    private int id;
    private string mm;
    private string price;
    private string volume;
    private string updown;
    private string bid;
    private string ask;
    private string sizes;
    private string note;
    private string avg;
    private bool marked;
    private DateTime started;
    private string timeFormat;
    /// <summary>
    /// Gray at construction, and the caller may replace either brush.
    /// </summary>
    public Brush DefaultBrush = new SolidBrush(Color.Gray);
    public Brush AlternateBrush = new SolidBrush(Color.Gray);

    public BigTradeRow(BigTrade item)
    {
        this.BigTrade = item;

        if (item != null)
        {
            this.Market = item.Market.Name();
        }
    }

    public int ID { get => this.id; set => this.id = value; }

    public string Time
    {
        get
        {
            // Shifts the stored trade time by the instrument's TimeZoneOffset in hours, then
            // formats it with the stored format. For example, 14:30 with an offset of -5 and
            // format HH:mm gives 09:30. Instrument must be assigned before Time is read, or this
            // throws.
            var dt = this.GetTradeTime();
            return dt.AddHours((double)this.Instrument.TimeZoneOffset).ToString(this.GetTimeFormat());
        }
    }

    public string Market { get => this.mm; set => this.mm = value; }
    public string Price { get => this.price; set => this.price = value; }
    public string Volume { get => this.volume; set => this.volume = value; }
    public string UpDown { get => this.updown; set => this.updown = value; }
    public string Bid { get => this.bid; set => this.bid = value; }
    public string Ask { get => this.ask; set => this.ask = value; }
    public string Sizes { get => this.sizes; set => this.sizes = value; }

    public string GetNote()
    {
        return this.note;
    }

    public void SetNote(string value)
    {
        this.note = value;
    }

    public string Avg { get => this.avg; set => this.avg = value; }

    public bool IsMarked()
    {
        return this.marked;
    }

    public void SetMarked(bool value)
    {
        this.marked = value;
    }

    public DateTime GetTradeTime()
    {
        return this.started;
    }

    public void SetTradeTime(DateTime value)
    {
        this.started = value;
    }

    public string GetTimeFormat()
    {
        return this.timeFormat;
    }

    public void SetTimeFormat(string value)
    {
        this.timeFormat = value;
    }

    public Brush BackgroundBrush { get => Brushes.Aqua; set { } }
    public Brush color { get => Brushes.Red; set { } }
}
