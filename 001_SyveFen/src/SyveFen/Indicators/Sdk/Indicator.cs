using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using OBVENO.Common;

namespace OBVENO.Indicators
{
    /// <summary>A bar as indicators see it: prices in money, volumes as counted.</summary>
    public class IndicatorCandle
    {
        public IndicatorCandle() { }

        public IndicatorCandle(SyveFen.Candle source) { }

        public DateTime Time;
        public decimal Open, High, Low, Close;
        public int Volume, Ask, Bid, Betweens, Delta, Ticks, OI, MaxOI, MinOI, MaxDelta, MinDelta;
    }

    /// <summary>Volumes traded at one price of a bar.</summary>
    public class PriceVolumeInfo
    {
        public decimal Price;
        public int Volume, Ask, Bid, Between, Ticks, Time;
    }

    /// <summary>A bar that can tell the volumes at each of its prices.</summary>
    public interface ISupportedPriceInfo
    {
    }

    public interface ICandleCreator
    {
        List<IndicatorCandle> Candles { get; }
        event Action<IndicatorCandle> OnNewCandle;
        event Action<IndicatorCandle> OnCandleChanged;
    }

    /// <summary>Bars and panels an indicator is calculated on.</summary>
    public interface IDataProvider
    {
        int CurrentBar { get; }
        List<string> Panels { get; }
        IndicatorCandle GetCandle(int bar);
        event Action<int> BarChanged;
    }

    /// <summary>
    /// Base of the indicators a chart panel holds: each output series gets a value per bar from
    /// OnCalculate, run over all bars when the data provider is set and again as bars change.
    /// </summary>
    public abstract class Indicator : INotifyPropertyChanged, IDisposable
    {
        private IDataProvider _dataProvider;
        private string _panel = IndicatorDataProvider.CandlesPanel;

        protected Indicator(string name) { Name = name; }

        [JsonIgnore] public List<IDataSeries> DataSeries { get; } = new List<IDataSeries>();
        [JsonIgnore] public List<LineSeries> LineSeries { get; } = new List<LineSeries>();
        [JsonIgnore] public List<SyveFen.DrawingObjects.TrendLine> TrendLines { get; } = new List<SyveFen.DrawingObjects.TrendLine>();
        public string Name { get; set; }

        public string Panel
        {
            get => _panel;
            set { _panel = value; OnPropertyChanged(nameof(Panel)); }
        }

        [JsonIgnore]
        public IDataProvider DataProvider
        {
            get => _dataProvider;
            set
            {
                if (_dataProvider != null) _dataProvider.BarChanged -= Calculate;
                _dataProvider = value;
                if (value == null) return;
                value.BarChanged += Calculate;
                RecalculateValues();
            }
        }

        [JsonIgnore] public int CurrentBar => _dataProvider?.CurrentBar ?? 0;

        public event PropertyChangedEventHandler PropertyChanged;

        public IndicatorCandle GetCandle(int bar) => _dataProvider.GetCandle(bar);

        public void RecalculateValues()
        {
            foreach (var s in DataSeries) s.Clear();
            for (int bar = 0; bar < CurrentBar; bar++) Calculate(bar);
        }

        public void Calculate(int bar) => OnCalculate(bar, GetCandle(bar).Close);

        protected abstract void OnCalculate(int bar, decimal value);

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            if (name != nameof(Panel) && _dataProvider != null) RecalculateValues();
        }

        public virtual void Dispose() => DataProvider = null;
    }

    /// <summary>An indicator type the manager offers.</summary>
    public class IndicatorTypeInfo
    {
        public IndicatorTypeInfo(Type type) { Type = type; }

        public Type Type { get; }

        public Indicator CreateIndicator() => (Indicator)Activator.CreateInstance(Type);
    }

    /// <summary>
    /// The indicators a chart can add: the built-in ones and those in the assemblies of the given
    /// folder; saves an indicator as its type name and settings, and loads it back.
    /// </summary>
    public class IndicatorManager
    {
        public IndicatorManager(string folder)
        {
            var assemblies = new List<Assembly> { typeof(Indicator).Assembly };
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, "*.dll"))
                {
                    try { assemblies.Add(Assembly.LoadFrom(file)); }
                    catch (Exception) { }
                }
            }
            Types = assemblies.SelectMany(a => a.SafeGetTypes())
                .Where(t => t.IsSubclassOf(typeof(Indicator)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => new IndicatorTypeInfo(t)).ToList();
        }

        public List<IndicatorTypeInfo> Types { get; }

        public string Save(Indicator indicator) => indicator.GetType().FullName + "\n" + JsonConvert.SerializeObject(indicator);

        /// <summary>Null when the saved type is not offered.</summary>
        public Indicator Load(string saved, IDataProvider dataProvider)
        {
            int split = saved.IndexOf('\n');
            var info = Types.FirstOrDefault(t => t.Type.FullName == saved.Substring(0, split));
            if (info == null) return null;
            var indicator = info.CreateIndicator();
            JsonConvert.PopulateObject(saved.Substring(split + 1), indicator);
            indicator.DataProvider = dataProvider;
            return indicator;
        }
    }

    internal static class AssemblyTypes
    {
        public static IEnumerable<Type> SafeGetTypes(this Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
