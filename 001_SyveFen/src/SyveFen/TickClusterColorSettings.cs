/*
 * Holds the color scheme for a tick cluster chart as a Settings subclass whose colors are grouped
 * for a property grid by Category and display-name attributes. The captioned constructor loads a
 * saved scheme from SettingsStorage as JSON. SetAsDefault writes the current scheme under that
 * same key, and ResetDefault reads a scheme from a second key. Both loading paths deserialize a
 * temporary instance and copy its colors in through SetSettings. Every public color setter stores
 * the value and then calls OnChangeProperty.
 */
namespace SyveFen
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Windows.Media;
	using OBVENO.Common;
	using OBVENO.Common.Logging;
	using OBVENO.Common.Localization;
	using SyveFen.Properties;

	public class TickClusterColorSettings : Settings
	{
		/// <summary>
		/// These field initializers are the built-in scheme that stays in effect whenever no stored
		/// scheme could be loaded.
		/// </summary>
		private Color buyColor = Colors.Lime;
		private Color sellColor = Colors.Red;
		private Color betweenColor = Colors.Gray;
		private Color backGroundColor = Colors.Black;
		private Color axisColor = Color.FromArgb(255, 150, 71, 6);
		private Color axisTextColor = Colors.Black;
		private Color axisCurrentBackColor = Colors.Gray;
		private Color cellBorderColor = Colors.Gray;
		private Color histogramColor = Colors.Gray;
		private Color texthistogramColor = Colors.White;
		private Color maxVolLevelcolor = Colors.Yellow;
		/// <summary>
		/// These two fields are exposed through BuysHighLowBG and SellsHighLowBG. SetSettings
		/// copies them field to field, so that copy does not call OnChangeProperty.
		/// </summary>
		private Color BuysHighLowBackGround = Colors.Green;
		private Color SellsHighLowBackGround = Colors.Maroon;
		private Color bidDepthColor = Colors.Green;
		private Color askDepthColor = Colors.Red;

        /// <summary>
        /// Caption is set before the stored scheme is loaded; the load replaces only colors, and
        /// only when it succeeds.
        /// </summary>
        public TickClusterColorSettings(string caption)
        {
            this.Caption = caption;
            this.SetStartingState();
        }

        /// <summary>
        /// Does not read storage, so an instance made this way keeps the field defaults;
        /// TickWindowSetting creates its settings this way.
        /// </summary>
        public TickClusterColorSettings()
        {

        }

        /// <summary>
        /// Copies every color from settings into this instance, mostly through the public setters,
        /// so OnChangeProperty runs once per color. A null settings throws on the first read,
        /// before anything has changed.
        /// </summary>
        public void SetSettings(TickClusterColorSettings settings)
		{
			this.BackGround = settings.BackGround;
			this.BuyColor = settings.BuyColor;
			this.SellColor = settings.SellColor;
			this.BetweenColor = settings.BetweenColor;
			this.BuysHighLowBackGround = settings.BuysHighLowBackGround;
			this.SellsHighLowBackGround = settings.SellsHighLowBackGround;
			this.AxisColor = settings.AxisColor;
			this.AxisTextColor = settings.AxisTextColor;
			this.AxisCurrentBackColor = settings.AxisCurrentBackColor;
			this.CellBorderColor = settings.CellBorderColor;
			this.HistogramColor = settings.HistogramColor;
			this.TextHistogramColor = settings.TextHistogramColor;
			this.MaxVolLevelcolor = settings.MaxVolLevelcolor;
			this.BuysHighLowBackGround = settings.BuysHighLowBackGround;
			this.SellsHighLowBackGround = settings.SellsHighLowBackGround;
			this.BidDepthColor = settings.BidDepthColor;
			this.AskDepthColor = settings.AskDepthColor;
		}

		/// <summary>
		/// Any exception from storage, deserialization or the copy is caught and logged at debug
		/// level. Construction therefore never fails, and the colors keep whatever values they had
		/// when the exception was raised.
		/// </summary>
		private void SetStartingState()
		{
			try
			{
				var value = SettingsStorage.Load(ResourceStrings.LookupString(-1879496179), string.Empty);
				var temp = JSONHelper.Deserialize<TickClusterColorSettings>(value);
				SetSettings(temp);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		public override void SetAsDefault()
		{
			try
			{
				// Serializes the whole object, so the stored JSON is what SetStartingState reads
				// back when a captioned instance is later created.
				var json = JSONHelper.Serialize(this);
				SettingsStorage.Save(ResourceStrings.LookupString(-1879496179), string.Empty, json);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		public override void ResetDefault()
		{
			try
			{
				// Reads from a different key than SetStartingState and SetAsDefault, so a reset
				// does not pick up the scheme saved by SetAsDefault.
				var value = SettingsStorage.Load(ResourceStrings.LookupString(-1879495201), string.Empty);
				var temp = JSONHelper.Deserialize<TickClusterColorSettings>(value);
				SetSettings(temp);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		#region ColorCategory

		/// <summary>
		/// The two depth-of-market colors are for the bid (buy) and ask (sell) sides.
		/// </summary>
		[Category("Depth of Market")]
		[LocalizedDisplayName(typeof(Resources), "Buys")]
		public Color BidDepthColor
		{
			get => this.bidDepthColor;
			set { bidDepthColor = value; OnChangeProperty(); }
		}
			   
		[Category("Depth of Market")]
		[LocalizedDisplayName(typeof(Resources), "Sells")]
		public Color AskDepthColor
		{
			get => this.askDepthColor;
			set { askDepthColor = value; OnChangeProperty(); }
		}

		[Category("Axis")]
		[DisplayName("Current Price Color")]
		public Color AxisCurrentBackColor { get => this.axisCurrentBackColor; set { axisCurrentBackColor = value; OnChangeProperty(); } }

		[Category("Axis")]
		[DisplayName("Axis Color")]
		public Color AxisColor { get => this.axisColor; set { axisColor = value; OnChangeProperty(); } }

		[DisplayName("Axis Text Color")]
		[Category("Axis")]
		public Color AxisTextColor { get => this.axisTextColor; set { axisTextColor = value; OnChangeProperty(); } }

		[LocalizedCategory(typeof(Resources), "Other")]
		public Color BackGround { get => this.backGroundColor; set { backGroundColor = value; OnChangeProperty(); } }

		[LocalizedCategory(typeof(Resources), "Other")]
		[DisplayName("Histogram Color")]
		public Color HistogramColor { get => this.histogramColor; set { histogramColor = value; OnChangeProperty(); } }

		[LocalizedCategory(typeof(Resources), "Other")]
		[DisplayName("Text in Histogram Color")]
		public Color TextHistogramColor { get => this.texthistogramColor; set { texthistogramColor = value; OnChangeProperty(); } }

		[LocalizedCategory(typeof(Resources), "Other")]
		[DisplayName("Max Volume Level")]
		public Color MaxVolLevelcolor { get => this.maxVolLevelcolor; set { maxVolLevelcolor = value; OnChangeProperty(); } }

		#endregion

		#region Cluster category

		[DisplayName(@"Buy Color")]
		[Category("Clusters")]
		public Color BuyColor { get => this.buyColor; set { buyColor = value; OnChangeProperty(); } }

		[DisplayName(@"Sell color")]
		[Category("Clusters")]
		public Color SellColor { get => this.sellColor; set { sellColor = value; OnChangeProperty(); } }

		[Category("Clusters")]
		[LocalizedDisplayName(typeof(Resources), "Betweencolor")]
		public Color BetweenColor { get => this.betweenColor; set { betweenColor = value; OnChangeProperty(); } }

		/// <summary>
		/// The public name differs from its backing field BuysHighLowBackGround, which SetSettings
		/// uses directly.
		/// </summary>
		[DisplayName(@"Buys at Daily High/Low background")]
		[Category("Clusters")]
		public Color BuysHighLowBG { get => this.BuysHighLowBackGround; set { BuysHighLowBackGround = value; OnChangeProperty(); } }

		[DisplayName(@"Sells at Daily High/Low background")]
		[Category("Clusters")]
		public Color SellsHighLowBG { get => this.SellsHighLowBackGround; set { SellsHighLowBackGround = value; OnChangeProperty(); } }

		[DisplayName(@"Cell border")]
		[Category("Clusters")]
		public Color CellBorderColor { get => this.cellBorderColor; set { cellBorderColor = value; OnChangeProperty(); } }

		#endregion
	}
}
