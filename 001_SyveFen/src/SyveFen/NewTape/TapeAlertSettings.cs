/*
 * Holds four independent tape alert groups, each made of a filtration mode, a minimum and maximum
 * volume, a selection background colour, a sound-enabled flag and a sound file path. Each public
 * property reads or writes one private field with no other logic. Localized category and
 * display-name attributes tie every property to one of four resource categories, so the five
 * fields of a group, plus its sound file, are labelled and grouped together. The constructor sets
 * only the colours and sound paths. GetCopy duplicates the whole object so callers can edit a
 * separate instance.
 */
namespace SyveFen.NewTape
{
	using OBVENO.Common.Localization;
	using SyveFen.Properties;
	using System.ComponentModel;
	using System.Windows.Media;

	/// <summary>
	/// The System.ComponentModel DisplayName attribute gives the class the label "Alerts" for any
	/// component that reads that attribute.
	/// </summary>
	[DisplayName("Alerts")]
	public class TapeAlertSettings
	{
		/// <summary>
		/// Group 1 fields. Groups 2 to 4 repeat the same five fields with suffixes 2, 3 and 4, so
		/// each group keeps its own state.
		/// </summary>
		private TapeAlertType _filterType;

		/// <summary>
		/// Starts at 0 because the constructor does not set it. Nothing in this class requires it
		/// to stay at or below _maxFilter.
		/// </summary>
		private int _minFilter;

		private int _maxFilter;

		/// <summary>
		/// Gets a non-default opaque value in the constructor. The other three colour fields are
		/// set the same way.
		/// </summary>
		private Color _cumTradesColor;

		private bool _enableSound;

		private TapeAlertType _filterType2;

		private int _minFilter2;

		private int _maxFilter2;

		private Color _cumTradesColor2;

		private bool _enableSound2;

		private TapeAlertType _filterType3;

		private int _minFilter3;

		private int _maxFilter3;

		private Color _cumTradesColor3;

		private bool _enableSound3;

		private TapeAlertType _filterType4;

		private int _minFilter4;

		private int _maxFilter4;

		private Color _cumTradesColor4;

		private bool _enableSound4;

		/// <summary>
		/// The sound paths for all four groups sit together here, away from their groups' other
		/// fields. Each is set to a non-null string in the constructor.
		/// </summary>
		private string _soundfile;

		private string _soundfile2;

		private string _soundfile3;

		private string _soundfile4;

		/// <summary>
		/// All six group-1 properties share the TapeFilter1Category key, which groups them. The
		/// display-name keys repeat across groups, so only the category tells the groups apart.
		/// </summary>
		[LocalizedCategory(typeof(Resources), "TapeFilter1Category")]
		[LocalizedDisplayName(typeof(Resources), "FiltrationMode")]
		public TapeAlertType AFilterType
		{
			// Copying this into a local and then reading the field is the same as returning
			// _filterType directly. Every getter below follows this shape.
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				TapeAlertType result;
				
				result = tapeAlertSettings._filterType;
				
				return result;
			}
			// Stores the value as given, with no range check and no change notification. Every
			// setter below behaves the same way.
			set
			{
				this._filterType = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "MinVolume")]
		[LocalizedCategory(typeof(Resources), "TapeFilter1Category")]
		public int MinFilter
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				int result;
				
				result = tapeAlertSettings._minFilter;
				
				return result;
			}
			// Accepts any int, including negatives or a value above MaxFilter. Any check on the
			// range has to happen wherever the bounds are used.
			set
			{
				this._minFilter = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "MaxVol")]
		[LocalizedCategory(typeof(Resources), "TapeFilter1Category")]
		public int MaxFilter
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				int result;
				
				result = tapeAlertSettings._maxFilter;
				
				return result;
			}
			set
			{
				this._maxFilter = value;
			}
		}

		[LocalizedCategory(typeof(Resources), "TapeFilter1Category")]
		[LocalizedDisplayName(typeof(Resources), "SelectionBackGroundColor")]
		public Color CumTradesColor
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				Color result;
				
				result = tapeAlertSettings._cumTradesColor;
				
				return result;
			}
			set
			{
				this._cumTradesColor = value;
			}
		}

		/// <summary>
		/// The flag and ZSoundFile are separate settings. This class does not require a file to be
		/// set when the flag is true.
		/// </summary>
		[LocalizedCategory(typeof(Resources), "TapeFilter1Category")]
		[LocalizedDisplayName(typeof(Resources), "EnableSoundAlert")]
		public bool XEnableSoundCumTrades
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				bool result;
				
				result = tapeAlertSettings._enableSound;
				
				return result;
			}
			set
			{
				this._enableSound = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "SoundFile")]
		[LocalizedCategory(typeof(Resources), "TapeFilter1Category")]
		public string ZSoundFile
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				string result;
				
				result = tapeAlertSettings._soundfile;
				
				return result;
			}
			set
			{
				this._soundfile = value;
			}
		}

		/// <summary>
		/// Group 2 matches group 1 property for property. Only the backing fields and the
		/// TapeFilter2Category key differ, so a new setting has to be added to all four groups to
		/// keep them aligned.
		/// </summary>
		[LocalizedCategory(typeof(Resources), "TapeFilter2Category")]
		[LocalizedDisplayName(typeof(Resources), "FiltrationMode")]
		public TapeAlertType AFilterType2
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				TapeAlertType result;
				
				result = tapeAlertSettings._filterType2;
				
				return result;
			}
			set
			{
				this._filterType2 = value;
			}
		}

		[LocalizedCategory(typeof(Resources), "TapeFilter2Category")]
		[LocalizedDisplayName(typeof(Resources), "MinVolume")]
		public int MinFilter2
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				int result;
				
				result = tapeAlertSettings._minFilter2;
				
				return result;
			}
			set
			{
				this._minFilter2 = value;
			}
		}

		[LocalizedCategory(typeof(Resources), "TapeFilter2Category")]
		[LocalizedDisplayName(typeof(Resources), "MaxVol")]
		public int MaxFilter2
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				int result;
				
				result = tapeAlertSettings._maxFilter2;
				
				return result;
			}
			set
			{
				this._maxFilter2 = value;
			}
		}

		[LocalizedCategory(typeof(Resources), "TapeFilter2Category")]
		[LocalizedDisplayName(typeof(Resources), "SelectionBackGroundColor")]
		public Color CumTradesColor2
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				Color result;
				
				result = tapeAlertSettings._cumTradesColor2;
				
				return result;
			}
			set
			{
				this._cumTradesColor2 = value;
			}
		}

		[LocalizedCategory(typeof(Resources), "TapeFilter2Category")]
		[LocalizedDisplayName(typeof(Resources), "EnableSoundAlert")]
		public bool XEnableSoundCumTrades2
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				bool result;
				
				result = tapeAlertSettings._enableSound2;
				
				return result;
			}
			set
			{
				this._enableSound2 = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "SoundFile")]
		[LocalizedCategory(typeof(Resources), "TapeFilter2Category")]
		public string ZSoundFile2
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				string result;
				
				result = tapeAlertSettings._soundfile2;
				
				return result;
			}
			set
			{
				this._soundfile2 = value;
			}
		}

		/// <summary>
		/// Group 3 follows the same pattern under TapeFilter3Category, backed by the fields with
		/// suffix 3.
		/// </summary>
		[LocalizedCategory(typeof(Resources), "TapeFilter3Category")]
		[LocalizedDisplayName(typeof(Resources), "FiltrationMode")]
		public TapeAlertType AFilterType3
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				TapeAlertType result;
				
				result = tapeAlertSettings._filterType3;
				
				return result;
			}
			set
			{
				this._filterType3 = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "MinVolume")]
		[LocalizedCategory(typeof(Resources), "TapeFilter3Category")]
		public int MinFilter3
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				int result;
				
				result = tapeAlertSettings._minFilter3;
				
				return result;
			}
			set
			{
				this._minFilter3 = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "MaxVol")]
		[LocalizedCategory(typeof(Resources), "TapeFilter3Category")]
		public int MaxFilter3
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				int result;
				
				result = tapeAlertSettings._maxFilter3;
				
				return result;
			}
			set
			{
				this._maxFilter3 = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "SelectionBackGroundColor")]
		[LocalizedCategory(typeof(Resources), "TapeFilter3Category")]
		public Color CumTradesColor3
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				Color result;
				
				result = tapeAlertSettings._cumTradesColor3;
				
				return result;
			}
			set
			{
				this._cumTradesColor3 = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "EnableSoundAlert")]
		[LocalizedCategory(typeof(Resources), "TapeFilter3Category")]
		public bool XEnableSoundCumTrades3
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				bool result;
				
				result = tapeAlertSettings._enableSound3;
				
				return result;
			}
			set
			{
				this._enableSound3 = value;
			}
		}

		[LocalizedCategory(typeof(Resources), "TapeFilter3Category")]
		[LocalizedDisplayName(typeof(Resources), "SoundFile")]
		public string ZSoundFile3
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				string result;
				
				result = tapeAlertSettings._soundfile3;
				
				return result;
			}
			set
			{
				this._soundfile3 = value;
			}
		}

		/// <summary>
		/// Group 4 follows the same pattern under TapeFilter4Category, backed by the fields with
		/// suffix 4.
		/// </summary>
		[LocalizedDisplayName(typeof(Resources), "FiltrationMode")]
		[LocalizedCategory(typeof(Resources), "TapeFilter4Category")]
		public TapeAlertType AFilterType4
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				TapeAlertType result;
				
				result = tapeAlertSettings._filterType4;
				
				return result;
			}
			set
			{
				this._filterType4 = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "MinVolume")]
		[LocalizedCategory(typeof(Resources), "TapeFilter4Category")]
		public int MinFilter4
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				int result;
				
				result = tapeAlertSettings._minFilter4;
				
				return result;
			}
			set
			{
				this._minFilter4 = value;
			}
		}

		[LocalizedCategory(typeof(Resources), "TapeFilter4Category")]
		[LocalizedDisplayName(typeof(Resources), "MaxVol")]
		public int MaxFilter4
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				int result;
				
				result = tapeAlertSettings._maxFilter4;
				
				return result;
			}
			set
			{
				this._maxFilter4 = value;
			}
		}

		[LocalizedCategory(typeof(Resources), "TapeFilter4Category")]
		[LocalizedDisplayName(typeof(Resources), "SelectionBackGroundColor")]
		public Color CumTradesColor4
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				Color result;
				
				result = tapeAlertSettings._cumTradesColor4;
				
				return result;
			}
			set
			{
				this._cumTradesColor4 = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "EnableSoundAlert")]
		[LocalizedCategory(typeof(Resources), "TapeFilter4Category")]
		public bool XEnableSoundCumTrades4
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				bool result;
				
				result = tapeAlertSettings._enableSound4;
				
				return result;
			}
			set
			{
				this._enableSound4 = value;
			}
		}

		[LocalizedCategory(typeof(Resources), "TapeFilter4Category")]
		[LocalizedDisplayName(typeof(Resources), "SoundFile")]
		public string ZSoundFile4
		{
			get
			{
				TapeAlertSettings tapeAlertSettings = this;
				
				string result;
				
				result = tapeAlertSettings._soundfile4;
				
				return result;
			}
			set
			{
				this._soundfile4 = value;
			}
		}

		/// <summary>
		/// Only the four colours and four sound paths get explicit values. Filter types, volume
		/// bounds and sound flags keep their type defaults: 0 for the ints and false for the bools.
		/// </summary>
		public TapeAlertSettings()
		{
			// An alpha of 255 makes each colour fully opaque. Each group gets its own channel
			// values, so the four groups start out visually distinct.
			this._cumTradesColor = Color.FromArgb(255, 44, 44, 96);
			// An empty string rather than null means a read of ZSoundFile on a new instance
			// returns a string object. The same holds for the other three paths.
			this._soundfile = "";
			this._cumTradesColor2 = Color.FromArgb(255, 80, 88, 45);
			this._soundfile2 = "";
			this._cumTradesColor3 = Color.FromArgb(255, 108, 60, 90);
			this._soundfile3 = "";
			this._cumTradesColor4 = Color.FromArgb(255, 57, 99, 90);
			this._soundfile4 = "";
			
		}

		/// <summary>
		/// Returns a new instance holding the same values as this one in all 24 fields. The ints,
		/// bools and Colors are value types and strings are immutable, so assigning these
		/// properties on the copy leaves the original unchanged.
		/// </summary>
		public TapeAlertSettings GetCopy()
		{
			TapeAlertSettings result;
			
			// MemberwiseClone returns object, so the cast is required. The clone is made without
			// running the constructor, so it carries the source's current values, not the
			// defaults.
			result = (TapeAlertSettings)base.MemberwiseClone();
			
			return result;
		}
	}
}
