/*
 * Settings for a delta indicator with legend support: buy and sell colors, kept as
 * System.Drawing.Color fields and exposed as WPF Color properties, with CreateEvent called after
 * each change. It also holds a private change-handler delegate that callers attach to and detach
 * from through AddChangedHandler and RemoveChangedHandler. The constructor turns off spread chart
 * support.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;
using SyveFen.Properties;
using OBVENO.Common.Localization;
using OBVENO.Types;

namespace SyveFen.Indicators.IndicatorsParameters
{
	public class DeltaIndicatorSettings : ShowLegendedSettings
	{
		public System.Drawing.Color BuyColor = System.Drawing.Color.Green;

		public System.Drawing.Color SellColor = System.Drawing.Color.Red;

		private EventHandler DeltaSettingsChanged;

		public DeltaIndicatorSettings()
		{
			IsSupportedSpreadCharts = false;
		}

		/// <summary>
		/// Adds the handler without a lock. It combines the current delegate with value, then swaps
		/// the result in with Interlocked.CompareExchange only if the field still holds the
		/// delegate it read. If another thread changed the field in between, the loop retries with
		/// the newer delegate.
		/// </summary>
		public void AddChangedHandler(EventHandler value)
		{
			EventHandler eventHandler = DeltaSettingsChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref DeltaSettingsChanged, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		/// <summary>
		/// Uses the same compare-and-swap loop as AddChangedHandler, but with Delegate.Remove.
		/// Removing a handler that was never added leaves the delegate as it was.
		/// </summary>
		public void RemoveChangedHandler(EventHandler value)
		{
			EventHandler eventHandler = DeltaSettingsChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref DeltaSettingsChanged, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		[LocalizedDisplayName(typeof(Resources), "Buys")]
		[LocalizedCategory(typeof(Resources), "Colors")]
		public Color buycolor
		{
			get
			{
				return BuyColor.To();
			}
			set
			{
				BuyColor = value.To();
				CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "Sells")]
		[LocalizedCategory(typeof(Resources), "Colors")]
		public Color sellcolor
		{
			get
			{
				return SellColor.To();
			}
			set
			{
				SellColor = value.To();
				CreateEvent();
			}
		}

		public override string ToString()
		{
			return ResourceStrings.LookupString(-1879465641);
		}
	}
}
