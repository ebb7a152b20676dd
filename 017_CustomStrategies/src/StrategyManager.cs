/*
 * Finds strategy types in a plugin folder and turns strategy instances into settings strings and
 * back. The constructor creates the folder if it is absent and scans it once, so LoadStrategy can
 * restore only types found in that scan. A saved string is JSON holding the type's
 * assembly-qualified name and the strategy's own JSON.
 */
namespace CustomStrategies
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Collections.ObjectModel;
	using System.Runtime.Serialization;
	using OBVENO.Common;
	using OBVENO.Common.Logging;
	using OBVENO.DataFeedsCore;

	public class StrategyManager
	{
		private readonly string _pluginPath;
		private ObservableCollection<StrategyTypeInfo> _strategyTypes;
		private ObservableCollection<IStrategy> _strategies;
		private IDataFeedConnector _api;

		public StrategyManager(string pluginPath = "Strategies")
		{
			_pluginPath = pluginPath;
			if (!Directory.Exists(_pluginPath))
				Directory.CreateDirectory(_pluginPath);
			StrategyTypes = new ObservableCollection<StrategyTypeInfo>(GetTypes());
			Strategies = new ObservableCollection<IStrategy>();
		}

		public ObservableCollection<StrategyTypeInfo> StrategyTypes
		{
			get => _strategyTypes;
			private set => _strategyTypes = value;
		}

		public ObservableCollection<IStrategy> Strategies
		{
			get => _strategies;
			private set => _strategies = value;
		}

		public IDataFeedConnector Api
		{
			get => _api;
			set => _api = value;
		}

		private List<StrategyTypeInfo> GetTypes()
		{
			var result = new List<StrategyTypeInfo>();
			// Only a file named CustomStrategies.dll directly in the folder is matched. If loading
			// it or listing its types fails, the error is logged and the file is skipped.
			var files = Directory.GetFiles(_pluginPath, "CustomStrategies.dll", SearchOption.TopDirectoryOnly);

			foreach (var file in files)
			{
				try
				{
					var assembly = Assembly.LoadFrom(file);
					foreach (var type in assembly.GetTypes())
					{
						if (typeof(IStrategy).IsAssignableFrom(type) && !type.IsAbstract)
						{
							// The name comes from DisplayNameAttribute, inherited ones included,
							// and falls back to the class name.
							var displayAttribute = type.GetCustomAttributes(typeof(DisplayNameAttribute), true).OfType<DisplayNameAttribute>().FirstOrDefault();
							result.Add(new StrategyTypeInfo {
								TypeName = type.AssemblyQualifiedName,
								Name = displayAttribute != null ? displayAttribute.DisplayName : type.Name,
								Type = type
							});
						}
					}
				}
				catch (Exception ex)
				{
					this.LogError("Ошибка при загрузке {0}: {1}", file, ex);
				}
			}

			return result;
		}

		/// <summary>
		/// Reverses SaveStrategy. The type name from the outer JSON must exactly match a scanned
		/// type, and the inner JSON is then read as that type. An unknown type or a null result
		/// throws InvalidOperationException.
		/// </summary>
		public IStrategy LoadStrategy(string settings)
		{
			var info = JSONHelper.Deserialize<StrategyInfo>(settings);
			var typeInfo = StrategyTypes.FirstOrDefault(t => t.TypeName == info.Type);
			if (typeInfo == null)
				throw new InvalidOperationException($"Не удалось найти тип {info.Type}");
			var strategy = JSONHelper.Deserialize<IStrategy>(info.Settings, typeInfo.Type);
			if (strategy == null)
				throw new InvalidOperationException($"Не удалось загрузить инструмент типа {typeInfo.Type}");
			return strategy;
		}

		public string SaveStrategy(IStrategy strategy)
		{
			var type = strategy.GetType();
			var info = new StrategyInfo { Type = type.AssemblyQualifiedName, Settings = JSONHelper.Serialize(strategy, type) };
			return JSONHelper.Serialize(info);
		}

		/// <summary>
		/// The type name is stored because the inner settings JSON alone does not say which
		/// concrete class to create.
		/// </summary>
		[DataContract]
		private sealed class StrategyInfo
		{
			[DataMember]
			public string Type { get; set; }

			[DataMember]
			public string Settings { get; set; }
		}
	}
}
