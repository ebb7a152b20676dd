/*
 * Backs an order entry ticket. It holds the editable order fields, the two sides of a level-2
 * book, and the choices offered for time in force, direction, type, route and portfolio, and
 * raises change notifications as values are set. Depth updates enter through AddMarketDepth, which
 * turns each one into a row and lets Execute insert, update or remove it in price order, then
 * shade rows by their share of the side's largest volume. Choosing a security rebuilds the price
 * formats from its tick size and resets both prices. SubmitOrder copies the current fields into an
 * order and hands it to the session's feed client.
 */
using OBVENO.DataFeedsCore;
using SyveFen.TradingModule;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;


public sealed class OrderTicketViewModel : INotifyPropertyChanged
{
    #region Privates

    /// <summary>
    /// Largest bid volume found at the last shading pass; while a new update leaves the maximum
    /// unchanged, only the touched row is reshaded.
    /// </summary>
    int _bidMaxVolume;
    /// <summary>
    /// Same cache for the ask side.
    /// </summary>
    int _askMaxVolume;
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Print format given to each new book row; it is set only by UpdatePriceFormat and stays null
    /// until that first runs.
    /// </summary>
    string _printPriceFormat;
    string _entryPriceFormat;
    decimal _increment;
    /// <summary>
    /// Lists every member of the enum as a choice; the direction and type collections below are
    /// built the same way.
    /// </summary>
    readonly ObservableCollection<TIF> _tifCollection = new ObservableCollection<TIF>((TIF[])Enum.GetValues(typeof(TIF)));
    TIF _selectedTIF;
    readonly ObservableCollection<OrderDirections> _directionsCollection = new ObservableCollection<OrderDirections>((OrderDirections[])Enum.GetValues(typeof(OrderDirections)));
    readonly ObservableCollection<OrderTypes> _typesCollection = new ObservableCollection<OrderTypes>((OrderTypes[])Enum.GetValues(typeof(OrderTypes)));
    readonly ObservableCollection<string> _routesCollection = new ObservableCollection<string>();
    string _selectedRoute;
    int _qty;
    decimal _price;
    decimal _stopPrice;
    OrderTypes _selectedOrderType;
    OrderDirections _selectedOrderDirection;
    readonly ObservableCollection<PriceLevel2> _bidsCollection = new ObservableCollection<PriceLevel2>();
    readonly ObservableCollection<PriceLevel2> _asksCollection = new ObservableCollection<PriceLevel2>();
    readonly ObservableCollection<Portfolio> _portfolios = new ObservableCollection<Portfolio>();
    Portfolio _selectedPortfolio;
    Security _selectedSecurity;
    bool _isSecurityreceived;
    bool _isPriceChangingAllowed;
    bool _isStopPriceChangingAllowed;
    string _accountID;
    string _instrument;

    #endregion

    #region Properties

    public string EntryPriceFormat
    {
        get { return _entryPriceFormat; }
        set
        {
            _entryPriceFormat = value;
            OnPropertyChanged();
        }
    }

    public decimal Increment
    {
        get { return _increment; }
        set
        {
            _increment = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<TIF> TimeInForce
    {
        get { return _tifCollection; }
    }

    public TIF SelectedTIF
    {
        get { return _selectedTIF; }
        set
        {
            _selectedTIF = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<OrderTypes> Types
    {
        get { return _typesCollection; }
    }

    public ObservableCollection<string> Routes
    {
        get { return _routesCollection; }
    }

    public string SelectedRoute
    {
        get { return _selectedRoute; }
        set
        {
            _selectedRoute = value;
            OnPropertyChanged();
        }
    }

    public int Qty
    {
        get { return _qty; }
        set
        {
            _qty = value;
            OnPropertyChanged();
        }
    }

    public decimal Price
    {
        get { return _price; }
        set
        {
            _price = value;
            OnPropertyChanged();
        }
    }

    public decimal StopPrice
    {
        get { return _stopPrice; }
        set
        {
            _stopPrice = value;
            OnPropertyChanged();
        }
    }

    public OrderTypes SelectedOrderType
    {
        get { return _selectedOrderType; }
        set
        {
            _selectedOrderType = value;
            // Price stays editable only for Limit and StopLimit, and stop price only for Stop and
            // StopLimit; any other type locks both without clearing their values.
            IsPriceChangingAllowed = (_selectedOrderType == OrderTypes.Limit || _selectedOrderType == OrderTypes.StopLimit);
            IsStopPriceChangingAllowed = (_selectedOrderType == OrderTypes.Stop || _selectedOrderType == OrderTypes.StopLimit) ? true : false;
            OnPropertyChanged();
        }
    }

    public OrderDirections SelectedOrderDirection
    {
        get { return _selectedOrderDirection; }
        set
        {
            _selectedOrderDirection = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<OrderDirections> Directions
    {
        get { return _directionsCollection; }
    }

    /// <summary>
    ///  From bigger bid to smaller
    /// </summary>
    public ObservableCollection<PriceLevel2> Bids
    {
        get { return _bidsCollection; }
    }

    /// <summary>
    /// From smaller ask to bigger
    /// </summary>
    public ObservableCollection<PriceLevel2> Asks
    {
        get { return _asksCollection; }
    }

    public ObservableCollection<Portfolio> PortfoliosCollection
    {
        get { return _portfolios; }
    }

    public Portfolio SelectedPortfolio
    {
        get { return _selectedPortfolio; }
        set
        {
            _selectedPortfolio = value;
            // AccountId follows the portfolio and is null when the portfolio is cleared; its
            // setter raises no change event, so only SelectedPortfolio notifies.
            AccountId = value == null ? null : value.AccountID;
            OnPropertyChanged();
        }
    }

    public string AccountId
    {
        get { return _accountID; }
        set
        {
            _accountID = value;
        }
    }

    public Security SelectedSecurity
    {
        get { return _selectedSecurity; }
        set
        {
            _selectedSecurity = value;
            // UpdatePriceFormat reads _selectedSecurity, so the field must be assigned first; with
            // a null security the old formats and increment are left as they were.
            if (_selectedSecurity != null)
                UpdatePriceFormat();
            IsSecurityreceived = _selectedSecurity == null ? false : true;
            if (_selectedSecurity != null)
                Increment = _selectedSecurity.TickSize;
            // Both prices are zeroed on every assignment, null included, so a price typed for one
            // security is not carried to the next.
            Price = StopPrice = 0;
            OnPropertyChanged();
        }
    }

    public string SecurityId
    {
        get { return _instrument; }
        set
        {
            // Stored without a change notification, unlike most setters here.
            _instrument = value;
        }
    }

    public bool IsSecurityreceived
    {
        get { return _isSecurityreceived; }
        set
        {
            _isSecurityreceived = value;
            OnPropertyChanged();
        }
    }

    public bool IsPriceChangingAllowed
    {
        get { return _isPriceChangingAllowed; }
        set
        {
            _isPriceChangingAllowed = value;
            OnPropertyChanged();
        }
    }

    public bool IsStopPriceChangingAllowed
    {
        get { return _isStopPriceChangingAllowed; }
        set
        {
            _isStopPriceChangingAllowed = value;
            OnPropertyChanged();
        }
    }

    #endregion


    #region Logic


    public void AddMarketDepths(IEnumerable<MarketDepth> list)
    {
        foreach (MarketDepth item in list)
        {
            AddMarketDepth(item);
        }
    }

    /// <summary>
    /// A missing ECN is stored as an empty string on the incoming object itself, so rows and later
    /// updates for that source share one ECN value when Execute matches them.
    /// </summary>
    public void AddMarketDepth(MarketDepth depth)
    {
        if (depth.ECN == null)
        {
            depth.ECN = string.Empty;
        }

        // The row takes the print format current at creation; rows already in the book keep the
        // format they were built with.
        PriceLevel2 level = new PriceLevel2(_printPriceFormat)
        {
            ECN = depth.ECN,
            Price = depth.Price,
            Time = depth.Time,
            Volume = depth.Volume
        };

        Execute(depth.Type == MarketDataType.Bid, level);
    }

    /// <summary>
    /// Applies one level to its side of the book, with bids kept from highest price down and asks
    /// from lowest up; several rows may share a price when their ECNs differ. The incoming level is
    /// named ask on both sides.
    /// </summary>
    private void Execute(bool isBid, PriceLevel2 ask)
    {
        ObservableCollection<PriceLevel2> depth = isBid ? Bids : Asks;

        // An empty side takes the level as is and returns, before the zero-volume check and the
        // shading pass.
        if (!depth.Any())
        {
            depth.Add(ask);
            return;
        }
        // Volume zero deletes the row with the same price and ECN, if there is one; returning here
        // leaves the other rows' shading and the cached maximum unchanged.
        if (ask.Volume == 0)
        {
            PriceLevel2 item = depth.FirstOrDefault(x => x.Price == ask.Price && x.ECN == ask.ECN);
            if (item != null)
            {
                depth.Remove(item);
            }
            return;
        }

        var items = depth.Where(x => x.Price == ask.Price).ToList();
        if (!CollectionChecks.HasItems(items))
        {
            // A new price goes before the first row that lies beyond it in the side's order, or at
            // the end. Example: bids 10.5, 10.3 and an incoming 10.4; the first lower price is
            // 10.3 at index 1, giving 10.5, 10.4, 10.3.
            PriceLevel2 item = isBid ? depth.FirstOrDefault(x => x.Price < ask.Price) : depth.FirstOrDefault(x => x.Price > ask.Price);
            if (item != null)
            {
                int index = depth.IndexOf(item);
                depth.Insert(index, ask);
            }
            else
            {
                depth.Add(ask);
            }
        }
        else
        {
            // Rows at the same price are told apart only by ECN.
            PriceLevel2 existing = items.FirstOrDefault(x => x.ECN == ask.ECN);

            if (existing == null)
            {
                // A new ECN at a known price goes before the first same-price row with less
                // volume, else before the first same-price row. Example: volumes 500 and 200 at
                // one price, so an incoming 300 lands between them.
                PriceLevel2 smaller = items.FirstOrDefault(x => x.Volume < ask.Volume) ?? items.First();
                int index = depth.IndexOf(smaller);
                depth.Insert(index, ask);
            }
            else
            {
                // Copying the volume before the search below makes the existing row equal to the
                // incoming volume, so it can never count as smaller than itself.
                existing.Time = ask.Time;
                existing.Volume = ask.Volume;
                // The existing row is updated in place; if a smaller row sits above it, the
                // incoming object is inserted there and the old one removed, so the list then
                // holds the new instance. Otherwise the row kept is the one shaded below.
                PriceLevel2 lol = items.FirstOrDefault(x => x.Volume < ask.Volume);
                if (lol != null && lol != existing)
                {
                    int index = depth.IndexOf(lol);
                    depth.Insert(index, ask);
                    depth.Remove(existing);
                }
                else
                    ask = existing;
            }
        }

        // Shading alpha is volume * 255 / max, so the largest row on the side is opaque. Example:
        // volume 300 against a max of 1200 gives 76500 / 1200 = 63.
        int max = depth.Max(ask1 => ask1.Volume);
        // Each side has one base colour; only the alpha changes with volume.
        Color color = isBid ? Color.FromArgb(93, 118, 167) : Color.FromArgb(136, 55, 56);

        if (isBid)
        {
            // With an unchanged maximum the other rows' ratios are unaffected, so only the row
            // just added or updated is reshaded.
            if (_bidMaxVolume == max)
            {
                byte a = (byte)(ask.Volume * 255 / _bidMaxVolume);
                ask.FillBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(a, color.R, color.G, color.B));

                return;
            }

            // A new maximum changes every ratio, so the cache is updated and the loop below
            // reshades the whole side.
            _bidMaxVolume = max;
        }

        if (!isBid)
        {
            if (_askMaxVolume == max)
            {
                byte a = (byte)(ask.Volume * 255 / _askMaxVolume);
                ask.FillBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(a, color.R, color.G, color.B));

                return;
            }

            _askMaxVolume = max;
        }

        foreach (var colection in depth)
        {
            byte a = (byte)(colection.Volume * 255 / max);
            colection.FillBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(a, color.R, color.G, color.B));
        }
    }


    #endregion

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so setters call this without
    /// arguments.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        // Copying the delegate first means a handler removed on another thread between the null
        // check and the call cannot cause a null reference.
        var handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Builds both price formats from the count of decimal digits in the selected security's tick
    /// size; it reads the security directly, so a call with none selected throws.
    /// </summary>
    public void UpdatePriceFormat()
    {
        var sep = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;

        // G29 with the invariant culture gives the exact value without trailing zeros. Example:
        // 0.25 becomes "0.25", with the separator at index 1 and length 4, so 4 - 1 - 1 = 2
        // digits; a whole tick such as 1 has no separator and gives 0.
        var vol = _selectedSecurity.TickSize.ToString("G29", CultureInfo.InvariantCulture);

        int index = vol.IndexOf(sep, StringComparison.Ordinal);

        int numbers = 0;

        if (index != -1)
            numbers = vol.Length - index - 1;

        string entryPriceFormat = "N";

        string printPriceFormat = ResourceStrings.LookupString(-1879463572);

        // One looked-up piece is appended to each format for every decimal digit counted above.
        for (int i = 0; i < numbers; i++)
        {
            printPriceFormat += ResourceStrings.LookupString(-1879445470);

            entryPriceFormat += ResourceStrings.LookupString(-1879445470);
        }

        printPriceFormat += ResourceStrings.LookupString(-1879463600);

        _printPriceFormat = printPriceFormat;

        // Only the entry format raises a change event; the print format reaches rows through
        // AddMarketDepth.
        EntryPriceFormat = entryPriceFormat;
    }

    /// <summary>
    /// Builds the order from the fields as they stand, with no checks here, and passes it to the
    /// session's feed client.
    /// </summary>
    public void SubmitOrder()
    {
        // GTC leaves the expiry empty; every other time in force expires at DateTime.Today, the
        // local date at midnight.
        Order order = new Order
        {
            Direction = _selectedOrderDirection,
            Security = _selectedSecurity,
            Type = _selectedOrderType,
            Price = _price,
            QuantityToFill = Qty,
            Portfolio = _selectedPortfolio,
            TriggerPrice = _stopPrice,
            Route = _selectedRoute,
            ExpiryDate = _selectedTIF == TIF.GTC ? (DateTime?)null : DateTime.Today,

        };
        AppSession.GetFeedClient().RegisterOrder(order);
    }

    /// <summary>
    /// Routes a clicked book price to the price the order type uses: Limit fills Price, Stop and
    /// StopLimit fill StopPrice and leave a StopLimit's limit price as it was, and other types
    /// ignore it.
    /// </summary>
    public void SetPriceFromLevel(PriceLevel2 ask)
    {
        if (SelectedOrderType == OrderTypes.Limit)
        {
            Price = ask.Price;
        }
        else if (SelectedOrderType == OrderTypes.Stop || SelectedOrderType == OrderTypes.StopLimit)
        {
            StopPrice = ask.Price;
        }
    }
}
