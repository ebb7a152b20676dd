namespace OBVENO.Types
{
	/// <summary>
	/// Bar time frame; the value is the length in minutes. None is the custom interval in seconds,
	/// Custom the custom interval in minutes. Aliases are the other names callers use.
	/// </summary>
	public enum TF
	{
		None = 0,
		Second = None,
		M1 = 1,
		Min1 = M1,
		Minute = M1,
		M5 = 5,
		Min5 = M5,
		M10 = 10,
		Min10 = M10,
		M15 = 15,
		Min15 = M15,
		M30 = 30,
		Min30 = M30,
		H1 = 60,
		Min60 = H1,
		Hour = H1,
		Day = 1440,
		D1 = Day,
		Daily = Day,
		Days = Day,
		Custom = -1,
		DayVolume = Custom
	}

	/// <summary>
	/// How a chart follows the windows linked to it.
	/// </summary>
	public enum LinkedWindowsMode
	{
		Off,
		Linked,
		Simple,
		Shift,
		Diapason,
		Histogram,
		Histogramm = Histogram,
		Horizaontal
	}

	/// <summary>
	/// What a cluster cell or cluster histogram shows.
	/// </summary>
	public enum ClusterType
	{
		Volume,
		BidAsk,
		Delta,
		RightVolume,
		RightDelta,
		RightVolumeProfile,
		Ticks,
		Tick = Ticks,
		Bid,
		Ask,
		BidXAsk,
		BidAskIceberg,
		BidAskLadder,
		DeltaVolume,
		Imbalance,
		LeftBidAskDifference,
		DotNetVolumeHistogram,
		SeparateClusters,
		Block,
		Text,
		Heatmap,
		TextHeatmap
	}

	/// <summary>
	/// Chart drawing modes and styles.
	/// </summary>
	public enum PaintingMode
	{
		Default,
		Off,
		Candles,
		Clusters,
		Profile,
		FootprintMode,
		Line,
		Outline,
		Solid,
		Daily,
		Diagonal,
		Pointer,
		Scale,
		OnlyLiveTrades,
		SynchChartsWithCrosshair
	}

	/// <summary>
	/// The account tier the login server grants; 0 (view only) when nothing is granted.
	/// </summary>
	public enum AccountPermission : byte
	{
		ViewOnly = 0,
		View = ViewOnly,
		ViewMode = ViewOnly,
		Limited,
		Standard,
		Professional,
		FullFunctional,
		Unlimited,
		TAS,
		Success,
		SystemProfiles
	}
}
