using System;

public sealed class TradeMarkerItem : CounterHolder
{
    public SpreadCalculator Instrument;

    public int Index;

    public ChangeNotifier Source;

    public DateTime StartTime;

    public DateTime EndTime;

    public int Kind;

    public int Suffix;

    public int Offset;

    public int Length;

    public bool IsHighlighted;

    public readonly string Label;

    public bool IsEnabled = true;

	public TradeMarkerItem(SpreadCalculator instrument, int index, ChangeNotifier source, DateTime startTime, DateTime endTime, int kind, int suffix, int offset, int length)
		: base(source.InstanceId)
	{
		Instrument = instrument;
		Index = index;
		Source = source;
		StartTime = startTime;
		EndTime = endTime;
		Kind = kind;
		Suffix = suffix;
		Offset = offset;
		Length = length;
		// Label is built once here, so later changes to the public fields do not update it.
		Label = string.Format(ResourceStrings.LookupString(-1879482893), Instrument.NormalizedName, (int)Instrument.Config.Type, Instrument.Config.IsCalculationByPointValue, Index, Kind, Instrument.TickSize);
		if (Kind == 8)
		{
			Label += Suffix;
		}
		// Kind 12 appends the integer sum, not both values: Offset 3 and Length 4 append "7".
		if (Kind == 12)
		{
			Label += Offset + Length;
		}
	}
}
