using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Resources;
using System.Collections.ObjectModel;

using OBVENO.Common;
using OBVENO.DataFeedsCore;
using OBVENO.Strategies;
using OBVENO.Types;
using ChartWindows;
using Xceed.Wpf.Toolkit;
using System.Windows.Input;

/// <summary>
/// View model for the instrument picker: the full instrument list grouped by category, lookup from
/// typed text, and an ordered favourites list that is kept here and only persisted by
/// SaveFavourites or the move methods.
/// </summary>
internal sealed class InstrumentsViewModel : INotifyPropertyChanged
{
    private readonly FavouritesManager favouritesManager;

    private ObservableCollection<Instrument2> favouriteInstruments;

    private ObservableCollection<InstrumentCategoryGroup> instruments = new ObservableCollection<InstrumentCategoryGroup>();

    private string searchText;

    private Instrument2 selectedInstrument;

    private InstrumentGroup selectedInstrumentsGroup;

    private ICommand addInstrumentToFavouritesCommand;

    private ICommand removeInstrumentCommand;

    private bool isSelected;

    private bool isExpanded;

    public InstrumentsViewModel()
    {
        this.favouritesManager = new FavouritesManager();
        var najsestTest = this.favouritesManager.Instruments;
        // One InstrumentCategoryGroup is built per distinct ExchangeName value, each holding that value's
        // instruments.
        var rozdel = najsestTest.GroupBy(testuj => testuj.ExchangeName).ToArray();
        for (int i = 0; i < rozdel.Count(); i++)
        {
            var testuj = new ObservableCollection<Instrument2>(rozdel[i].ToList());
            this.instruments.Add(new InstrumentCategoryGroup(testuj, rozdel[i].Key));
        }

        this.favouriteInstruments = new ObservableCollection<Instrument2>(this.favouritesManager.FavouriteInstruments);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<Instrument2> SearchInstruments
    {
        get
        {
            return new ObservableCollection<Instrument2>(AppSession.Instruments);
        }
    }

    public ObservableCollection<Instrument2> FavouriteInstruments
    {
        get
        {
            return this.favouriteInstruments;
        }

        set
        {
            this.favouriteInstruments = value;
            this.RaisePropertyChanged(ResourceStrings.LookupString(-1879506143));
        }
    }

    public InstrumentGroup SelectedInstrumentsGroup
    {
        get
        {
            return this.selectedInstrumentsGroup;
        }

        set
        {
            this.selectedInstrumentsGroup = value;
            this.RaisePropertyChanged(ResourceStrings.LookupString(-1879506170));
        }
    }

    public Instrument2 SelectedInstrument
    {
        get
        {
            return this.selectedInstrument;
        }

        set
        {
            // Setting SearchText below runs the lookup again. When it finds this same instrument
            // the inner SelectedInstrument assignment is skipped, so there is no recursion.
            this.selectedInstrument = value;
            if (this.selectedInstrument != null)
                this.SearchText = this.selectedInstrument.NameCode;
            this.RaisePropertyChanged(ResourceStrings.LookupString(-1879506201));
        }
    }

    public string SearchText
    {
        get
        {
            return this.searchText;
        }

        set
        {
            // A null value makes GetInstrument throw on name.Contains. Text that finds nothing
            // leaves the current selection unchanged.
            this.searchText = value;
            Instrument2 newInstruments = this.GetInstrument(value);
            if (newInstruments != null)
            {   
                if (this.SelectedInstrument != newInstruments)
                {
                    foreach (var item in this.Instruments)
                    {
                        // Every category is collapsed first, so only the category holding the
                        // found instrument's class stays expanded.
                        item.IsExpanded = false;

                        foreach (var risin in item.CategoryInstruments)
                        {
                            if (risin.GroupName == newInstruments.Class)
                            {
                                this.SelectedInstrumentsGroup = risin;
                                this.SelectedInstrumentsGroup.IsSelected = true;
                                item.IsExpanded = true;
                            }
                        }
                    }

                    this.SelectedInstrument = newInstruments;
                }
            }
            this.RaisePropertyChanged(ResourceStrings.LookupString(-1879506210));
        }
    }

    public ObservableCollection<InstrumentCategoryGroup> Instruments
    {
        get
        {
            var collestHook = this.instruments;
            // Categories are sorted by name descending, then any group named "Perpetual" is
            // swapped into the last slot. The group it swaps with lands in the Perpetual group's
            // old place, so the descending order is not kept for that one group. A new collection
            // is built on every get, so bindings never see later changes to the backing field.
            var result = collestHook.OrderByDescending(t => t.CategoryName).ToArray();
            for (int i = 0; i < result.Length; i++)
                if (result[i].CategoryName == "Perpetual")
                {
                    InstrumentCategoryGroup prom = result[result.Length - 1];
                    result[result.Length - 1] = result[i];
                    result[i] = prom;
                }
            return new ObservableCollection<InstrumentCategoryGroup>(result);
        }

        set
        {
            this.instruments = value;
        }
    }

    public bool IsSelected
    {
        get
        {
            return this.isSelected;
        }

        set
        {
            this.isSelected = value;
        }
    }

    /// <summary>
    /// False by default   
    /// </summary>
    public bool IsExpanded
    {
        get
        {
            return this.isExpanded;
        }

        set
        {
            this.isExpanded = value;
        }
    }

    public void SaveFavourites()
    {
        this.favouritesManager.FavouriteInstruments = this.FavouriteInstruments.ToList();
        this.favouritesManager.SaveFavourites();
    }

    public ICommand RemoveInstrumentCommand
    {
        get
        {
            return this.removeInstrumentCommand ?? (this.removeInstrumentCommand = new DelegateCommand<Instrument2>(this.RemoveInstrument));
        }
    }

    public ICommand AddInstrumentToFavouritesCommand
    {
        get
        {
            return this.addInstrumentToFavouritesCommand ?? (this.addInstrumentToFavouritesCommand = new DelegateCommand<Instrument2>(this.AddInstrumentToFavourites));
        }
    }

    private void RemoveInstrument(Instrument2 instrument)
    {
        if (instrument == null)
        {
            return;
        }

        if (instrument.Continuous)
        {
            instrument = instrument.GetOriginal();

            if (instrument == null)
            {
                return;
            }

            // Continuous favourites are matched by the instrument GetOriginal() returns rather than by
            // reference, so a different continuous object that maps to the same instrument is
            // still found and removed.
            Instrument2 testFinds = this.favouriteInstruments.FirstOrDefault(itemToRemove => itemToRemove.Continuous && itemToRemove.GetOriginal() == instrument);

            if (testFinds != null)
            {
                this.favouriteInstruments.Remove(testFinds);
            }
        }
        else
        {
            this.favouriteInstruments.Remove(instrument);
        }

        this.RaisePropertyChanged(ResourceStrings.LookupString(-1879506143));
    }

    private void AddInstrumentToFavourites(Instrument2 instrument)
    {
        if (instrument == null)
        {
            return;
        }

        // Duplicates are detected by NameCode, not by reference, so a second object with the same
        // NameCode is ignored.
        if (!this.favouriteInstruments.ToList().Exists(x => x.NameCode == instrument.NameCode))
        {
            this.favouriteInstruments.Add(instrument);
            this.RaisePropertyChanged(ResourceStrings.LookupString(-1879506143));
        }
    }

    protected void RaisePropertyChanged(string propertyName)
    {
        if (this.PropertyChanged != null)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Index 0 makes the target -1, which ObservableCollection.Move rejects with
    /// ArgumentOutOfRangeException. The new order is pushed to the manager but not saved.
    /// </summary>
    public void MoveFavouriteUp(int index)
    {
        this.favouriteInstruments.Move(index, index - 1);
        this.favouritesManager.FavouriteInstruments = this.favouriteInstruments.ToList();
        this.RaisePropertyChanged(ResourceStrings.LookupString(-1879506143));
    }

    /// <summary>
    /// The last index makes the target equal to Count, which Move rejects with
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void MoveFavouriteDown(int index)
    {
        this.favouriteInstruments.Move(index, index + 1);
        this.favouritesManager.FavouriteInstruments = this.favouriteInstruments.ToList();
        this.RaisePropertyChanged(ResourceStrings.LookupString(-1879506143));
    }

    private Instrument2 GetInstrument(string name)
    {
        // Any text containing ':' is treated as a continuous-contract code and never falls back to
        // the name or class search.
        if (name.Contains(":"))
        {
            return this.GetContinuousInstrument(name);
        }

        // Lookup order: exact Name first, then Class starting with the text (ordinal), then Name
        // containing the text. A partial match returns a result only when every match shares one
        // Class. For example, three matches in class "ES" return one instrument, but matches
        // across "ES" and "ESX" return null.
        Instrument2 instrument = this.favouritesManager.Instruments.Find(x => x.Name == name);

        if (instrument == null)
        {
            List<Instrument2> instruments = this.favouritesManager.Instruments.FindAll(x => x.Class.IndexOf(name, StringComparison.Ordinal) == 0);

            if (!CollectionChecks.HasItems(instruments))
            {
                instruments = this.favouritesManager.Instruments.FindAll(x => x.Name.Contains(name));
            }

            if (CollectionChecks.HasItems(instruments))
            {
                // Entries with IsCurrent set are preferred; otherwise the first match is used.
                var firstItem = instruments.FirstOrDefault(x => x.IsCurrent)
                                ?? instruments.First();

                if (instruments.Count(x => x.Class == firstItem.Class) == instruments.Count())
                {
                    instrument = firstItem;
                }
            }
        }

        return instrument;
    }

    private Instrument2 GetContinuousInstrument(string instrument)
    {
        // "PERPETUAL" and " DEFERRED" are stripped so the text can be compared with group names.
        instrument = instrument.Replace("PERPETUAL", string.Empty).Replace(" DEFERRED", string.Empty);

        foreach (InstrumentCategoryGroup gam in this.Instruments)
        {
            foreach (var obj in gam.CategoryInstruments)
            {
                if (obj.GroupName == instrument)
                {
                    if (obj.GroupInstruments.Any())
                    {
                        var first = obj.GroupInstruments.First();

                        // This break exits only the inner loop over groups in the current
                        // category, and the search continues in the next category.
                        if (first.Type == SymbolType.Continuous
                            || first.Type == SymbolType.DeferredSpread)
                        {
                            break;
                        }
                    }

                    Instrument2 test = obj.GroupInstruments.FirstOrDefault(x => x.IsCurrent && x.Continuous);

                    if (test != null)
                    {
                        return test;
                    }
                }
            }
        }

        return null;
    }
}
