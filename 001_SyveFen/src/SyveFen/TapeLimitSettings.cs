/*
 * Keeps the limit tape's colour and font settings, stored as JSON under the "TVSLimitTape" key of
 * SettingsStorage. The caption constructor loads stored values over the field defaults,
 * SetAsDefault writes the current values, and ResetDefault puts the field defaults back. Loading
 * and resetting both copy values in through SetSettings. Failures are only logged at debug level,
 * so the object keeps whatever values it had reached. TapeWindowSetting is a separate holder for
 * one tape window's layout and its nested tape settings.
 */
using System;
using System.Drawing;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Common.Localization;
using OBVENO.View;
using SyveFen.Properties;

namespace SyveFen
{
    public class TapeLimitSettings : Settings
    {
        public string LayoutName = "Default";

        /// <summary>
        /// The caption argument is not used, and Caption is always the fixed text. Only this
        /// constructor reads storage; the parameterless one keeps the field initializers.
        /// </summary>
        public TapeLimitSettings(string caption)
        {
            Caption = "Tape Limit Volume";
            SetStartingState();
        }

        public TapeLimitSettings() { }

        /// <summary>
        /// Copies seven values. All but betweenColor go through property setters, so each raises
        /// OnChangeProperty; betweenColor is written straight to the field and raises nothing.
        /// FontSize keeps its current value when the source holds zero or less.
        /// </summary>
        public void SetSettings(TapeLimitSettings settings)
        {
            this.LayoutName = settings.LayoutName;
            this.BackGround = settings.BackGround;
            this.BuyColor = settings.BuyColor;
            this.SellColor = settings.SellColor;
            this.FontSize = settings.FontSize;
            this.betweenColor = settings.BetweenColor;
            this.NewlevelColor = settings.NewlevelColor;
        }

        private void SetStartingState()
        {
            try
            {
                string s = SettingsStorage.Load("TVSLimitTape", string.Empty);
                // An empty stored string means nothing was saved, so the field-initializer
                // defaults stay in place.
                if (s == string.Empty) return;

                TapeLimitSettings settings = JSONHelper.Deserialize<TapeLimitSettings>(s);
                this.SetSettings(settings);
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
                string s = JSONHelper.Serialize<TapeLimitSettings>(this);
                SettingsStorage.Save("TVSLimitTape", string.Empty, s);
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
                // The loaded string is discarded. The values come from a fresh parameterless
                // instance, which holds only the field initializers: Lime, Red, Black, 12, Gray,
                // CornflowerBlue and "Default".
                SettingsStorage.Load("TVSLimitTape", string.Empty);
                TapeLimitSettings settings = new TapeLimitSettings();
                this.SetSettings(settings);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        private System.Windows.Media.Color buyColor = System.Windows.Media.Colors.Lime;

        [LocalizedDisplayName(typeof(Resources), "BuyColor")]
        [LocalizedCategory(typeof(Resources), "CategoryMain")]
        public System.Windows.Media.Color BuyColor
        {
            get
            {
                return this.buyColor;
            }

            set
            {
                this.buyColor = value;
                this.OnChangeProperty();
            }
        }

        private System.Windows.Media.Color sellColor = System.Windows.Media.Colors.Red;

        [LocalizedDisplayName(typeof(Resources), "SellColor")]
        [LocalizedCategory(typeof(Resources), "CategoryMain")]
        public System.Windows.Media.Color SellColor
        {
            get
            {
                return this.sellColor;
            }

            set
            {

                this.sellColor = value;
                this.OnChangeProperty();
            }
        }

        private System.Windows.Media.Color backGroundColor = System.Windows.Media.Colors.Black;


        [LocalizedCategory(typeof(Resources), "CategoryMain")]
        [LocalizedDisplayName(typeof(Resources), "BackGround")]
        public System.Windows.Media.Color BackGround
        {
            get
            {
                return this.backGroundColor;
            }

            set
            {
                this.backGroundColor = value;
                this.OnChangeProperty();

            }
        }

        private double fontSize = 12d;

        [LocalizedCategory(typeof(Resources), "CategoryMain")]
        [LocalizedDisplayName(typeof(Resources), "FontSize")]
        public double FontSize
        {
            get { return fontSize; }
            // A zero or negative size is dropped without raising a change, so setting -1 leaves
            // the default of 12.
            set { if (value > 0) { this.fontSize = value; this.OnChangeProperty(); } }
        }

        private System.Windows.Media.Color betweenColor = System.Windows.Media.Colors.Gray;
        [LocalizedDisplayName(typeof(Resources), "Betweencolor")]
        [LocalizedCategory(typeof(Resources), "CategoryMain")]
        public System.Windows.Media.Color BetweenColor { get { return betweenColor; } set { betweenColor = value; OnChangeProperty(); } }

        private System.Windows.Media.Color _newLevelColor = System.Windows.Media.Colors.CornflowerBlue;

        [LocalizedDisplayName(typeof(Resources), "NewlevelColor")]
        [LocalizedCategory(typeof(Resources), "CategoryMain")]
        public System.Windows.Media.Color NewlevelColor { get { return _newLevelColor; } set { _newLevelColor = value; OnChangeProperty(); } }


    }

    /// <summary>
    /// Field-only record of a tape window's layout name, instrument, position, size, state and
    /// topmost flag, plus its alert, colour and filter settings; it has no behaviour of its own.
    /// </summary>
    public class TapeWindowSetting
    {
        public bool IsWPFWindow = false;
        public string LayoutName = "Default";
        public string instrument = string.Empty;
        public WindowPlacementPosition WindowPosition;
        public double Left = 0d;
        public double Top = 0d;
        public double Width = 0d;
        public double Height = 0d;
        /// <summary>
        /// Calling new on an enum yields its zero value, so both this WindowState and State below
        /// start as Normal.
        /// </summary>
        public System.Windows.WindowState WindowState = new System.Windows.WindowState();
        public System.Windows.Forms.FormWindowState State = new System.Windows.Forms.FormWindowState();
        public bool OnTop = false;
        public Point location = new Point();
        public Size size = new Size();
        public SyveFen.NewTape.TapeAlertSettings AlertSettings = new SyveFen.NewTape.TapeAlertSettings();
        public SyveFen.NewTape.TapeColorSettings settings = new SyveFen.NewTape.TapeColorSettings();
        public SyveFen.NewTape.SmartTapeFiltersSettings filtersSettings = new SyveFen.NewTape.SmartTapeFiltersSettings();

    }

}
