/*
 * Finds strategy classes in plugin assemblies and turns strategy instances into a JSON settings
 * string and back. The constructor makes sure the plugin directory exists, scans its DLLs once to
 * fill StrategyTypes, and starts with an empty Strategies collection. SaveStrategy wraps the
 * strategy's own JSON together with its assembly-qualified type name. LoadStrategy reads that
 * wrapper, looks up the matching entry in StrategyTypes, and deserializes the inner JSON to that
 * type. StrategyTypeInfo records each type that was found and can create a new instance of it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;

namespace OBVENO.Strategies
{
    /// <summary>
    /// The strategies manager
    /// </summary>
    public class StrategyManager
    {
        /// <summary>
        /// Directory to search strategies
        /// </summary>
        private readonly string _pluginPath;

        /// <summary>
        /// Filled only once, in the constructor, because LoadStrategiesType is private and is
        /// called nowhere else; DLLs copied into the plugin directory afterwards are not picked up
        /// by an existing manager.
        /// </summary>
        private ObservableCollection<StrategyTypeInfo> _strategyTypes;
        /// <summary>
        /// Gets all available strategies
        /// </summary>
        public ObservableCollection<StrategyTypeInfo> StrategyTypes
        {
            get { return _strategyTypes; }
        }

        private void SetStrategyTypes(ObservableCollection<StrategyTypeInfo> value)
        {
            _strategyTypes = value;
        }

        private ObservableCollection<IStrategy> _strategies;
        /// <summary>
        /// Gets strategies
        /// </summary>
        public ObservableCollection<IStrategy> Strategies
        {
            get { return _strategies; }
        }

        private void SetStrategies(ObservableCollection<IStrategy> value)
        {
            _strategies = value;
        }

        private IDataFeedConnector _api;
        /// <summary>
        /// Gets or sets api
        /// </summary>
        public IDataFeedConnector Api
        {
            get { return _api; }
            set { _api = value; }
        }

        /// <summary>
        /// Create an instance of strategy manager
        /// </summary>
        /// <param name="pluginPath">Directory to find strategies</param>
        public StrategyManager(string pluginPath = "Strategies")
        {
            _pluginPath = pluginPath;

            // The default path is relative, so it resolves against the process working directory;
            // creating the directory keeps the later GetFiles call from throwing on a missing
            // directory.
            if (!Directory.Exists(_pluginPath))
            {
                Directory.CreateDirectory(_pluginPath);
            }

            SetStrategyTypes(new ObservableCollection<StrategyTypeInfo>(LoadStrategiesType()));
            SetStrategies(new ObservableCollection<IStrategy>());
        }

        /// <summary>
        /// Load strategies types
        /// </summary>
        private List<StrategyTypeInfo> LoadStrategiesType()
        {
            var result = new List<StrategyTypeInfo>();
            // Only the top level is searched, so assemblies in subfolders are never scanned.
            var files = Directory.GetFiles(_pluginPath, "*.dll", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                // A file that fails to load or reflect is logged and skipped, so one bad DLL does
                // not stop the scan of the rest.
                try
                {
                    var asembly = System.Reflection.Assembly.LoadFrom(file);
                    foreach (var type in asembly.GetTypes())
                    {
                        // IsAssignableFrom is also true for IStrategy itself and for abstract
                        // implementations; Type.IsAbstract is true for both, so the next check
                        // drops types that Activator could not instantiate.
                        if (typeof(IStrategy).IsAssignableFrom(type))
                        {
                            if (type.IsAbstract) continue;
                            // The display name is searched for on base classes too; for example, a
                            // class MyStrategy with no DisplayName attribute is listed by its
                            // short name, "MyStrategy".
                            var attr = type.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true)
                                .OfType<System.ComponentModel.DisplayNameAttribute>().FirstOrDefault();

                            result.Add(new StrategyTypeInfo
                                {
                                    TypeName = type.AssemblyQualifiedName, 
                                    Name = attr != null ? attr.DisplayName : type.Name,
                                    Type = type
                                });
                        }
                    }
                }
                catch (Exception exception)
                {
                    this.LogError("Error loading assemply from file:{0}. {1}", file, exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Load strategy based on settings
        /// </summary>
        /// <param name="settings">Settings string</param>
        public IStrategy LoadStrategy(string settings)
        {
            var info = Common.JSONHelper.Deserialize<StrategyInfo>(settings);
            // The lookup compares the full assembly-qualified string, which includes the assembly
            // version, so settings saved against a different build of the plugin find no match and
            // cause the throw below.
            var strategyTypeInfo = StrategyTypes.FirstOrDefault(x => x.TypeName == info.Type);
            if(strategyTypeInfo == null) throw new InvalidOperationException("Cant find strategy type with name:" + info.Type);
            var strategy = Common.JSONHelper.Deserialize<IStrategy>(info.Settings, strategyTypeInfo.Type);
            if (strategy == null) throw new InvalidOperationException("Cant deserialize strategy with type:" + strategyTypeInfo.Type);
            return strategy;
        }

        /// <summary>
        /// Save strategy to string settings
        /// </summary>
        public string SaveStrategy(IStrategy strategy)
        {
            var type = strategy.GetType();
            // The strategy is serialized with its runtime type, not as IStrategy, so members of
            // the concrete class are included; its JSON is then stored as a string inside the
            // outer JSON, and LoadStrategy unwraps the two layers in reverse order.
            var settings = new StrategyInfo {Type = type.AssemblyQualifiedName, Settings = Common.JSONHelper.Serialize(strategy, type)};
            return Common.JSONHelper.Serialize(settings);
        }

        /// <summary>
        /// With DataContract serialization, only the members marked DataMember are written, so both
        /// of these properties are required for a round trip.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        private sealed class StrategyInfo
        {
            private string _type;
            [System.Runtime.Serialization.DataMember]
            public string Type
            {
                get { return _type; }
                set { _type = value; }
            }

            private string _settings;
            [System.Runtime.Serialization.DataMember]
            public string Settings
            {
                get { return _settings; }
                set { _settings = value; }
            }
        }
    }

    public class StrategyTypeInfo
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _typeName;
        public string TypeName
        {
            get { return _typeName; }
            set { _typeName = value; }
        }

        private Type _type;
        public Type Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Activator needs a public parameterless constructor on Type, and each call returns a new
        /// instance.
        /// </summary>
        public IStrategy CreateStrategy()
        {
            return (IStrategy) Activator.CreateInstance(Type);
        }

        public override string ToString()
        {
            return string.Format("Name: {0}, Type: {1}", Name, Type);
        }
    }    
}
