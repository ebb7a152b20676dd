/*
 * Declares three settings types: a bag of public fields for a limit tape window, MainSettings with
 * a single clamped percentage and a change-notification hook, and the two-value TapeMode enum.
 */
using System;
using System.ComponentModel;
using System.Windows;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Common.Xaml;
using OBVENO.View;
using OBVENO.View.Converters;
using SyveFen.NewTape;

namespace SyveFen
{
	#region LimitTapeWindowSettings
	public class LimitTapeWindowSettings
	{
		/// <summary>
		/// Fields are initialised inline, so a new instance starts with layout "TopRight", an empty
		/// instrument and TapeLimitSettings built from an empty string.
		/// </summary>
		public string LayoutName = "TopRight";

		public string instrument = string.Empty;
		public TapeLimitSettings settings = new TapeLimitSettings(string.Empty);
		public WindowPlacementPosition WindowPosition;
		public WindowState WindowState;

		public double
			time,
			bid,
			ask,
			sizes,
			dbid,
			dask,
			result,

			Left,
			Top,
			Width,
			Height;
	}
	#endregion

	#region MainSettings
	// настройки, воторые будут одинаковы для всех режимов и вкладок
	[LocalizedDisplayName(typeof(Properties.Resources), "CommonSettings")]
	public class MainSettings : INotifyPropertyChanged
	{
		public MainSettings() : base()
		{
		}

		/// <summary>
		/// Defaults to 70; the public setter keeps any later value inside 1 to 100.
		/// </summary>
		int _valueAreaPecent = 70;

		#region PropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Copies the delegate to a local before the null check, so a handler removed on another
		/// thread between the check and the call cannot cause a null invocation.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region Overview

		[LocalizedCategory(typeof(Properties.Resources), "Common")]
		[LocalizedDisplayName(typeof(Properties.Resources), "ValueAreaPercent")]
		public int ValueAreaPercent
		{
			get { return _valueAreaPecent; }
			// Clamps to 1..100: 150 becomes 100, 0 or -5 become 1, and 70 stays 70.
			set { _valueAreaPecent = Math.Max(1, Math.Min(100, value)); }
		}
		#endregion
	}
	#endregion

	#region TapeMode

	public enum TapeMode
	{
		Cumulative,
		SeparateTrades
	}

	#endregion
}
