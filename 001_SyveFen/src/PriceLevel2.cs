/*
 * A bindable row for one price level: price and its text form, an ECN string, volume, time and
 * fill brush. Every setter stores the value and raises PropertyChanged with the property's name,
 * with no check for an unchanged value, so bound views refresh on every assignment.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

public sealed class PriceLevel2 : INotifyPropertyChanged
{
    /// <summary>
    /// A composite format that string.Format fills with the price as argument 0, for example
    /// "{0:F2}".
    /// </summary>
    private readonly string _format = string.Empty;
    private decimal _price;
    private string _ecn = string.Empty;
    private int _volume;
    private string _strPrice = string.Empty;
    private DateTime _time;
    private Brush _fillBrush = Brushes.Transparent;

    public PriceLevel2(string format)
    {
        _format = format;
    }

    public string ECN
    {
        get => _ecn;
        set
        {
            _ecn = value;
            RaisePropertyChanged("ECN");
        }
    }

    public string StrPrice
    {
        get => _strPrice;
        set
        {
            _strPrice = value;
            RaisePropertyChanged("StrPrice");
        }
    }

    public decimal Price
    {
        get => _price;
        set
        {
            _price = value;
            // StrPrice is set before Price is announced, so a listener reacting to "Price" already
            // sees the matching text.
            StrPrice = string.Format(_format, _price);
            RaisePropertyChanged("Price");
        }
    }

    public int Volume
    {
        get => _volume;
        set
        {
            _volume = value;
            RaisePropertyChanged("Volume");
        }
    }

    public DateTime Time
    {
        get => _time;
        set
        {
            _time = value;
            RaisePropertyChanged("Time");
        }
    }

    public Brush FillBrush
    {
        get => _fillBrush;
        set
        {
            _fillBrush = value;
            RaisePropertyChanged("FillBrush");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string info)
    {
        // Does nothing when no handler is attached.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
}
