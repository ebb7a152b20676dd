/*
 * Holds a market's id, short and full names, and an enabled flag. Of these, only Enabled raises
 * PropertyChanged, with the property name taken from ResourceStrings. Bound views are therefore
 * notified of enabled toggles only.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

public sealed class MarketDescriptor : INotifyPropertyChanged
{
    private string marketFullName;

    private string marketName;

    private int id;

    private bool enabled = true;

    public MarketDescriptor()
    {
    }

    /// <summary>
    /// Among these properties, only Enabled is marked as a DataMember.
    /// </summary>
    [DataMember]
    public bool Enabled
    {
        get
        {
            return enabled;
        }
        set
        {
            enabled = value;
            // Notifies on every set, including when the value is unchanged.
            OnPropertyChanged(ResourceStrings.LookupString(-1879457888));
        }
    }

    public string MarketName
    {
        get
        {
            return marketName;
        }
        set
        {
            this.marketName = value;
        }
    }

    public string MarketFullName
    {
        get
        {
            return marketFullName;
        }
        set
        {
            this.marketFullName = value;
        }
    }

    public int Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Handler exceptions are swallowed, so a failing subscriber cannot make the Enabled setter
    /// throw.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        try
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        catch
        {
        }
    }
}
