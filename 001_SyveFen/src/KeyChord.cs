/*
 * Holds a list of keyboard keys as one chord, shows it as key names joined by " + ", and raises
 * PropertyChanged for Keys when the chord is cleared or renamed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

public sealed class KeyChord  : INotifyPropertyChanged
{
    private List<Key>  _Keys;
    
   
    public List<Key> Keys
    {
        get {return _Keys;}
        set { _Keys = value; }
    }
    public string Name
    {
        get { return ToString(); }
        set
        {
            // Only an empty string changes the keys, by clearing them; any other value leaves them
            // as they are, and both cases raise the notification.
            if (value != string.Empty) {}
            else
            {
            	Keys.Clear();
            }
            this.OnPropertyChanged(nameof (Keys));
        }
    }


    public event PropertyChangedEventHandler PropertyChanged;

    public sealed override string ToString()
    {
        string s = string.Empty;
        for (int index = 0; index < this.Keys.Count; ++index)
        {
            string str = this.Keys[index].ToString();
			// Any key name that contains OemPlus or OemMinus is shortened to just that text.
			if (str.Contains("OemPlus"))
				str = "OemPlus";
			if (str.Contains("OemMinus"))
				str = "OemMinus";
			s = s + str;
            if (index != this.Keys.Count - 1)
                s += " + ";
        }
        return s;
    }

    public static int GetHashCode2(KeyChord chord)
    {
        // Product of the key hash codes seeded with 1, so key order does not matter and an empty
        // chord gives 1.
        return chord.Keys.Aggregate(1, (current, key) => current*key.GetHashCode());
    }
    
    public void Reset()
    {
        Keys.Clear();
        OnPropertyChanged(nameof (Keys));
    }
    [MethodId]
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler changedEventHandler = this.PropertyChanged;
        if (changedEventHandler == null)
            return;
        changedEventHandler(this, new PropertyChangedEventArgs(propertyName));
    }
}
