/*
 * Converts between the connector's order, security and market data objects and QuickFIX FIX 4.4
 * messages, all through extension methods. On the way out, an Order is turned into FIX order type,
 * side, time-in-force, expire date and normalized prices. On the way in, ExecutionReport,
 * OrderCancelReject, SecurityList, SecurityDefinition, market data, PositionReport and
 * CollateralReport fields are read tag by tag into plain values, and most readers return a default
 * or throw InvalidOperationException when a tag is absent. A read-only table keyed by symbol code
 * supplies a name and a decimal count. NormalizeCode runs before every lookup in that table, so a
 * code with two extra trailing characters still finds its entry.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Globalization;
using global::System.Linq;
using global::System.Net;
using global::OBVENO.Common;
using global::OBVENO.DataFeedsCore;
using global::OBVENO.FixConnector;
using global::QuickFix;
using global::QuickFix.Fields;
using global::QuickFix.FIX44;

/// <summary>
/// Stateless helpers whose only shared data is the static code table below. Every security-key
/// reader builds its key the same way, so keys taken from different message types can be compared.
/// </summary>
internal static class FeedMappingExtensions
{
	/// <summary>
	/// Maps a symbol code to a pair: Item1 is what GetExchangeName returns and Item2 is what
	/// GetDecimals returns. Keys are matched with the default case-sensitive string comparer. The
	/// collection initializer calls Add for each entry, so a repeated key would throw while the
	/// type initializes and make every member of this class unusable.
	/// </summary>
	private static readonly Dictionary<string, Tuple<string, int>> Items = new Dictionary<string, Tuple<string, int>>
	{
		{ TextResolver.DecodeText(-1887949285), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887949260), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887949254), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887949247), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887949225), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887949219), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887949213), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887949207), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887949185), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950459), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950453), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950447), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950425), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950418), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950412), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950406), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950400), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950377), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950371), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950365), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950359), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950337), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887945218), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 4) },
		{ TextResolver.DecodeText(-1887950587), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950581), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950575), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950553), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950547), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950541), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950534), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950528), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950505), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950499), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950493), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950487), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950465), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950715), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950708), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950702), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950696), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950674), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950667), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 0) },
		{ TextResolver.DecodeText(-1887950641), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950635), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950629), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950623), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950601), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950595), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950845), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950839), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950817), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 0) },
		{ TextResolver.DecodeText(-1887950811), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887950786), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887950780), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887950774), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887950768), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887950745), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887950739), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 0) },
		{ TextResolver.DecodeText(-1887950732), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 0) },
		{ TextResolver.DecodeText(-1887950726), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887949952), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 0) },
		{ TextResolver.DecodeText(-1887949930), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 0) },
		{ TextResolver.DecodeText(-1887949924), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 0) },
		{ TextResolver.DecodeText(-1887949918), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 0) },
		{ TextResolver.DecodeText(-1887949912), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 0) },
		{ TextResolver.DecodeText(-1887949890), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 0) },
		{ TextResolver.DecodeText(-1887949883), new Tuple<string, int>(TextResolver.DecodeText(-1887949877), 0) },
		{ TextResolver.DecodeText(-1887949858), new Tuple<string, int>(TextResolver.DecodeText(-1887949877), 0) },
		{ TextResolver.DecodeText(-1887949851), new Tuple<string, int>(TextResolver.DecodeText(-1887949877), 0) },
		{ TextResolver.DecodeText(-1887949844), new Tuple<string, int>(TextResolver.DecodeText(-1887949877), 0) },
		{ TextResolver.DecodeText(-1887949838), new Tuple<string, int>(TextResolver.DecodeText(-1887949877), 0) },
		{ TextResolver.DecodeText(-1887949832), new Tuple<string, int>(TextResolver.DecodeText(-1887949877), 0) },
		{ TextResolver.DecodeText(-1887950066), new Tuple<string, int>(TextResolver.DecodeText(-1887949877), 0) },
		{ TextResolver.DecodeText(-1887950060), new Tuple<string, int>(TextResolver.DecodeText(-1887949877), 0) },
		{ TextResolver.DecodeText(-1887950053), new Tuple<string, int>(TextResolver.DecodeText(-1887949877), 0) },
		{ TextResolver.DecodeText(-1887950047), new Tuple<string, int>(TextResolver.DecodeText(-1887949877), 0) },
		{ TextResolver.DecodeText(-1887950025), new Tuple<string, int>(TextResolver.DecodeText(-1887949877), 0) },
		{ TextResolver.DecodeText(-1887950019), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887950012), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887950006), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887950000), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887949977), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887949971), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887949964), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 0) },
		{ TextResolver.DecodeText(-1887949958), new Tuple<string, int>(TextResolver.DecodeText(-1887950207), 0) },
		{ TextResolver.DecodeText(-1887950187), new Tuple<string, int>(TextResolver.DecodeText(-1887950207), 0) },
		{ TextResolver.DecodeText(-1887950180), new Tuple<string, int>(TextResolver.DecodeText(-1887950207), 0) },
		{ TextResolver.DecodeText(-1887950173), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950147), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950140), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950133), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950127), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950105), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950099), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950092), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950085), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950334), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950327), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950320), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 0) },
		{ TextResolver.DecodeText(-1887950298), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887950288), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887950266), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887950260), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887950254), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887950248), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887950226), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887950220), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887950214), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951488), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951466), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951460), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951454), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951448), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951425), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951419), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951413), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951407), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951385), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951379), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951373), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951367), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951601), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951594), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951587), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951581), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951575), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951553), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 0) },
		{ TextResolver.DecodeText(-1887951547), new Tuple<string, int>(TextResolver.DecodeText(-1887951540), 0) },
		{ TextResolver.DecodeText(-1887951536), new Tuple<string, int>(TextResolver.DecodeText(-1887951540), 0) },
		{ TextResolver.DecodeText(-1887951513), new Tuple<string, int>(TextResolver.DecodeText(-1887951540), 0) },
		{ TextResolver.DecodeText(-1887951507), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951738), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951732), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951726), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951720), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951698), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951692), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951686), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951679), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951672), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951649), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951643), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951637), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951630), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951624), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951858), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951851), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951845), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951839), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951817), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951811), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951805), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951798), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951792), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951770), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951764), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951758), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887951752), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887950962), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887950956), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887950950), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 0) },
		{ TextResolver.DecodeText(-1887950944), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887950918), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887950911), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887950904), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887950881), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887950875), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887950869), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887950862), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887950856), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951090), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951084), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951077), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951071), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951049), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951042), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951035), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951029), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951022), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951016), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887950994), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887950988), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887950982), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951231), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951209), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951202), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951195), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887951189), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 0) },
		{ TextResolver.DecodeText(-1887945225), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 5) },
		{ TextResolver.DecodeText(-1887951182), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 4) },
		{ TextResolver.DecodeText(-1887951175), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 4) },
		{ TextResolver.DecodeText(-1887951168), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 4) },
		{ TextResolver.DecodeText(-1887951145), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 4) },
		{ TextResolver.DecodeText(-1887951138), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 7) },
		{ TextResolver.DecodeText(-1887951131), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 6) },
		{ TextResolver.DecodeText(-1887951124), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 4) },
		{ TextResolver.DecodeText(-1887951117), new Tuple<string, int>(TextResolver.DecodeText(-1887949279), 4) },
		{ TextResolver.DecodeText(-1887951110), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 3) },
		{ TextResolver.DecodeText(-1887951359), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 3) },
		{ TextResolver.DecodeText(-1887951352), new Tuple<string, int>(TextResolver.DecodeText(-1887950660), 3) },
		{ TextResolver.DecodeText(-1887951329), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 2) },
		{ TextResolver.DecodeText(-1887951322), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 4) },
		{ TextResolver.DecodeText(-1887951315), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 2) },
		{ TextResolver.DecodeText(-1887951308), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 3) },
		{ TextResolver.DecodeText(-1887951301), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 4) },
		{ TextResolver.DecodeText(-1887951294), new Tuple<string, int>(TextResolver.DecodeText(-1887950921), 1) },
		{ TextResolver.DecodeText(-1887951287), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 3) },
		{ TextResolver.DecodeText(-1887951280), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 4) },
		{ TextResolver.DecodeText(-1887951257), new Tuple<string, int>(TextResolver.DecodeText(-1887950805), 1) },
		{ TextResolver.DecodeText(-1887951250), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 1) },
		{ TextResolver.DecodeText(-1887951243), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 2) },
		{ TextResolver.DecodeText(-1887951236), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 2) },
		{ TextResolver.DecodeText(-1887952509), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 2) },
		{ TextResolver.DecodeText(-1887952502), new Tuple<string, int>(TextResolver.DecodeText(-1887950167), 2) },
		{ TextResolver.DecodeText(-1887952495), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 2) },
		{ TextResolver.DecodeText(-1887952473), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 2) },
		{ TextResolver.DecodeText(-1887952466), new Tuple<string, int>(TextResolver.DecodeText(-1887951501), 2) },
		{ TextResolver.DecodeText(-1887952459), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 7) },
		{ TextResolver.DecodeText(-1887952452), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 6) },
		{ TextResolver.DecodeText(-1887952445), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 7) },
		{ TextResolver.DecodeText(-1887952438), new Tuple<string, int>(TextResolver.DecodeText(-1887950292), 5) },
		{ TextResolver.DecodeText(-1887952431), new Tuple<string, int>(TextResolver.DecodeText(-1887950207), 0) },
		{ TextResolver.DecodeText(-1887952424), new Tuple<string, int>(TextResolver.DecodeText(-1887952401), 0) },
		{ TextResolver.DecodeText(-1887952398), new Tuple<string, int>(TextResolver.DecodeText(-1887952401), 2) },
		{ TextResolver.DecodeText(-1887952391), new Tuple<string, int>(TextResolver.DecodeText(-1887952401), 2) },
		{ TextResolver.DecodeText(-1887952640), new Tuple<string, int>(TextResolver.DecodeText(-1887952401), 2) },
		{ TextResolver.DecodeText(-1887952617), new Tuple<string, int>(TextResolver.DecodeText(-1887952610), 3) },
		{ TextResolver.DecodeText(-1887952607), new Tuple<string, int>(TextResolver.DecodeText(-1887952610), 2) },
		{ TextResolver.DecodeText(-1887952600), new Tuple<string, int>(TextResolver.DecodeText(-1887952579), 1) },
		{ TextResolver.DecodeText(-1887952575), new Tuple<string, int>(TextResolver.DecodeText(-1887952579), 0) },
		{ TextResolver.DecodeText(-1887952554), new Tuple<string, int>(TextResolver.DecodeText(-1887952549), 2) },
		{ TextResolver.DecodeText(-1887952529), new Tuple<string, int>(TextResolver.DecodeText(-1887952549), 2) },
		{ TextResolver.DecodeText(-1887952524), new Tuple<string, int>(TextResolver.DecodeText(-1887952549), 3) },
		{ TextResolver.DecodeText(-1887952519), new Tuple<string, int>(TextResolver.DecodeText(-1887952549), 2) },
		{ TextResolver.DecodeText(-1887952754), new Tuple<string, int>(TextResolver.DecodeText(-1887952579), 1) }
	};

	/// <summary>
	/// Get mapped symbol code.
	/// </summary>
	public static string NormalizeCode(this SecurityFilter @this)
	{

		// A null receiver throws here instead of failing later on the Code access.
		switch (@this)
		{
			case null:
				throw new ArgumentNullException("this");
		}
		// A null or empty code yields an empty string rather than a lookup.
		switch (@this.Code)
		{
			case null:
			case "":
				return string.Empty;
		}
		// Only codes of four or more characters are candidates for trimming, and a code that is
		// already a table key is kept as is.
		if (@this.Code.Length >= 4)
		{
			if (FeedMappingExtensions.Items.ContainsKey(@this.Code))
			{
				return @this.Code;
			}
			// A code not in the table loses its last two characters. For example, "ABCD12" becomes
			// "ABCD", and a four-character code missing from the table, such as "WXYZ", becomes
			// "WX". The trimmed result is not checked against the table here, so callers that look
			// it up may still miss.
			return @this.Code.Substring(0, @this.Code.Length - 2);
		}
		// Codes of one to three characters are returned unchanged.
		return @this.Code;
	}

	/// <summary>
	/// Get asset code
	/// </summary>
	public static string GetExchangeName(this SecurityFilter @this)
	{
		// Same null guard as NormalizeCode, checked before the code is read.
		if (@this == null)
		{
			throw new ArgumentNullException("this");
		}
		// An empty or null code returns an empty name and skips the table, so no exception is
		// raised for it.
		switch (@this.Code)
		{
			case null:
			case "":
				return string.Empty;
		}
		// The lookup uses the normalized code, so a full code with two trailing characters
		// resolves to the entry of its shorter form.
		var mappedCode = @this.NormalizeCode();
		// This one-argument TryGetValue is an extension call, and the code treats a null result as
		// a missing entry.
		var item = FeedMappingExtensions.Items.TryGetValue(mappedCode);
		if (item == null)
		{
			// A code that is absent both as given and after trimming ends here, and the message
			// shows the normalized code that was searched.
			throw new InvalidOperationException(string.Format("Metals code mapping for {0} not found", mappedCode));
		}
		// Item1 of the table pair is the value handed back as the exchange name.
		return item.Item1;
	}

	/// <summary>
	/// Get decimals
	/// </summary>
	public static decimal GetDecimals(this SecurityFilter @this)
	{
		// Null guard, as in the other table readers.
		if (@this == null)
		{
			throw new ArgumentNullException("this");
		}
		// An empty or null code gives zero decimals instead of a lookup.
		switch (@this.Code)
		{
			case null:
			case "":
				return 0;
		}
		// Normalization and lookup follow the same path as GetExchangeName, so both methods fail
		// for the same codes.
		var mappedCode = @this.NormalizeCode();
		var item = FeedMappingExtensions.Items.TryGetValue(mappedCode);
		if (item == null)
		{
			throw new InvalidOperationException(string.Format("Metals code mapping for {0} not found", mappedCode));
		}
		// Item2 is an int in the table and is widened to decimal on return. An entry stored with 4
		// therefore comes back as 4m.
		return item.Item2;
	}

	/// <summary>
	/// Get IPEndPoint
	/// </summary>
	/// <param name="Host">Host</param>
	/// <param name="Port">Port</param>
	/// <returns>IPEndPoint</returns>
	public static IPEndPoint ToIPEndPoint(this string Host, int Port, bool IgnoreMultipleIps)
	{
		// Dns.GetHostAddresses accepts either a host name or an IP literal, and for a literal it
		// returns that single address without a DNS query.
		var hostAddresses = Dns.GetHostAddresses(Host);
		// An empty result is reported as an unresolvable host rather than passed on.
		if (hostAddresses.Length == 0)
		{
			throw new ArgumentException("Can't resolve host name or it is incorrect", "Host");
		}
		// When IgnoreMultipleIps is true, a name that resolves to more than one address is
		// rejected. When it is false, several addresses are allowed.
		if (IgnoreMultipleIps && hostAddresses.Length > 1)
		{
			throw new ArgumentException("Exchange has a couple of IP`s, which is not supported. Please check connection settings.", "Host");
		}
		// The last resolved address is used. With the addresses A and B and IgnoreMultipleIps
		// false, the endpoint is B:Port.
		return new IPEndPoint(hostAddresses.Last<IPAddress>(), Port);
	}

	/// <summary>
	/// Folds the four handled connection types into two names, with two types per name. Any other
	/// enum value throws.
	/// </summary>
	public static string GetConnectionName(this FixConnecionType @this)
	{
		// The value is copied into a local before the switch, and the switch reads only that copy.
		FixConnecionType fixConnecionType = @this;
		switch (fixConnecionType)
		{
			case FixConnecionType.Cts:
			case FixConnecionType.TradingTechnologies:
				{
					return TextResolver.DecodeText(-1887952771);
				}
			case FixConnecionType.Obveno:
			case FixConnecionType.Quik:
				{
					return TextResolver.DecodeText(-1887952789);
				}
			default:
				throw new ArgumentOutOfRangeException("@this");
		}
	}

	/// <summary>
	/// Clears only the exchange-assigned and runtime fields: external number, id, state, time and
	/// unfilled volume. Price, direction, type, security and expiry are left alone, so the same
	/// order can be sent again.
	/// </summary>
	public static void ResetOrder(this Order @this)
	{
		@this.ExtId = 0L;
		@this.Id = string.Empty;
		@this.State = OrderStates.None;
		@this.Time = DateTime.MinValue;
		@this.Unfilled = 0;
	}

	/// <summary>
	/// Maps the order type to the FIX OrdType character, and the order must not be null.
	/// </summary>
	public static char ToFixOrderType(this Order @this)
	{
		OrderTypes type = @this.Type;
		switch (type)
		{
			case OrderTypes.Market:
				{
					return OrdType.MARKET;
				}
			case OrderTypes.Limit:
				{
					return OrdType.LIMIT;
				}
			case OrderTypes.Stop:
				{
					return OrdType.STOP;
				}
			case OrderTypes.StopLimit:
				{
					return OrdType.STOP_LIMIT;
				}
			// Unknown is sent as FOREX_MARKET. On the way back, GetOrderType has no case for that
			// character and returns Unknown, so the two methods agree on a round trip.
			case OrderTypes.Unknown:
				{
					return OrdType.FOREX_MARKET;
				}
			default:
				// Any type outside the five listed throws, so a new OrderTypes member needs its
				// own case here.
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Only Buy and Sell have FIX sides. Any other direction value throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public static char ToFixSide(this Order @this)
	{
		OrderDirections direction = @this.Direction;
		switch (direction)
		{
			case OrderDirections.Buy:
				{
					return Side.BUY;
				}
			case OrderDirections.Sell:
				{
					return Side.SELL;
				}
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Undoes the security's price multiplier before sending. A Price of 12500 with a
	/// PriceMultiplier of 100 is sent as 125. A multiplier of zero throws DivideByZeroException,
	/// because decimal division does not return infinity.
	/// </summary>
	public static decimal GetNormalizedPrice(this Order @this)
	{
		return @this.Price / @this.Security.PriceMultiplier;
	}

	/// <summary>
	/// Same scaling as GetNormalizedPrice, applied to the trigger price of stop orders.
	/// </summary>
	public static decimal GetNormalizedTriggerPrice(this Order @this)
	{
		return @this.TriggerPrice / @this.Security.PriceMultiplier;
	}

	/// <summary>
	/// Chooses a TimeInForce from ExpiryDate alone. No expiry means GOOD_TILL_CANCEL, today's date
	/// means DAY, DateTime.MinValue means FILL_OR_KILL, and any other date means GOOD_TILL_DATE.
	/// GetExpireTime maps each of these back to the same ExpiryDate value.
	/// </summary>
	public static TimeInForce ToFixTimeInForce(this Order @this)
	{
		if (!@this.ExpiryDate.HasValue)
		{
			return new TimeInForce(TimeInForce.GOOD_TILL_CANCEL);
		}
		var expiryDate = @this.ExpiryDate;
		var today = DateTime.Today;
		// The comparison includes the time part, so only midnight today matches. An expiry of
		// today at 15:00 falls through to GOOD_TILL_DATE.
		if ((expiryDate.HasValue ? (expiryDate.GetValueOrDefault() == today ? 1 : 0) : 0) != 0)
		{
			return new TimeInForce(TimeInForce.DAY);
		}
		expiryDate = @this.ExpiryDate;
		var minValue = DateTime.MinValue;
		// DateTime.MinValue acts as an in-band marker for fill-or-kill, so it must not be used as
		// a real expiry date.
		if ((expiryDate.HasValue ? (expiryDate.GetValueOrDefault() == minValue ? 1 : 0) : 0) != 0)
		{
			return new TimeInForce(TimeInForce.FILL_OR_KILL);
		}
		// Any other date is treated as a real expiry, and ToFixExpireDate supplies its date field.
		return new TimeInForce(TimeInForce.GOOD_TILL_DATE);
	}

	/// <summary>
	/// Reports whether an order carries a real expiry date. Null and DateTime.MinValue both count
	/// as none, while today's date counts as an expiry even though ToFixTimeInForce sends it as
	/// DAY.
	/// </summary>
	public static bool HasExpiry(this Order @this)
	{
		if (!@this.ExpiryDate.HasValue)
		{
			return false;
		}
		var expiryDate = @this.ExpiryDate;
		var minValue = DateTime.MinValue;
		// After the earlier check the value is always present, so the result is true for every
		// date except MinValue.
		return !expiryDate.HasValue || expiryDate.GetValueOrDefault() != minValue;
	}

	/// <summary>
	/// Callers must check that ExpiryDate is set first, for example through HasExpiry, because a
	/// null expiry throws. A MinValue expiry would format as "00010101".
	/// </summary>
	public static ExpireDate ToFixExpireDate(this Order @this)
	{
		if (!@this.ExpiryDate.HasValue)
		{
			throw new InvalidOperationException("Order doesnt contain expire date");
		}
		// The expiry is sent as a FIX local market date, yyyyMMdd, with no time part and no
		// dependence on the current culture.
		return new ExpireDate(@this.ExpiryDate.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// The key is SecurityID when present. Otherwise it is Symbol and SecurityExchange joined by a
	/// fixed separator, the same form every key method here produces. A report with neither throws.
	/// </summary>
	public static string GetExecutionSecurityKey(this ExecutionReport @this)
	{
		if (@this.IsSetSecurityID())
		{
			return @this.SecurityID.Obj;
		}
		if (@this.IsSetSymbol() && @this.IsSetSecurityExchange())
		{
			return @this.Symbol.Obj + TextResolver.DecodeText(-1887952126) + @this.SecurityExchange.Obj;
		}
		throw new InvalidOperationException("Security identifier is missing");
	}

	/// <summary>
	/// A missing TransactTime yields DateTime.MinValue rather than an exception, so callers must
	/// treat MinValue as "not sent".
	/// </summary>
	public static DateTime GetTransactTime(this ExecutionReport @this)
	{
		if (!@this.IsSetTransactTime())
		{
			return DateTime.MinValue;
		}
		// QuickFIX has already parsed the FIX UTCTimestamp into a DateTime here, and the value is
		// returned without any time-zone conversion.
		return @this.TransactTime.Obj;
	}

	public static DateTime? GetExpireTime(this ExecutionReport @this)
	{
		// Without TimeInForce, ExpireDate is read when present and null is returned otherwise.
		// Otherwise the switch reads TimeInForce.
		if (!@this.IsSetTimeInForce())
		{
			return @this.IsSetExpireDate() ? DateTime.ParseExact(@this.ExpireDate.Obj, "yyyyMMdd", CultureInfo.InvariantCulture) : (DateTime?)null;
		}
		char obj = @this.TimeInForce.Obj;
		switch (obj)
		{
			case TimeInForce.DAY:
				{
					return DateTime.Today;
				}
			case TimeInForce.FILL_OR_KILL:
				{
					return DateTime.MinValue;
				}
			case TimeInForce.GOOD_TILL_CANCEL:
				{
					return null;
				}
			case TimeInForce.GOOD_TILL_DATE:
				{
					// GOOD_TILL_DATE relies on ExpireDate being present, as yyyyMMdd like
					// ToFixExpireDate writes it.
					return DateTime.ParseExact(@this.ExpireDate.Obj, "yyyyMMdd", CultureInfo.InvariantCulture);
				}
			// These time-in-force values carry no date and give null, the same as
			// GOOD_TILL_CANCEL.
			case TimeInForce.AT_THE_OPENING:
			case TimeInForce.GOOD_TILL_CROSSING:
			case TimeInForce.IMMEDIATE_OR_CANCEL:
				{
					return null;
				}
		}
		// Any other time-in-force character, such as GOOD_TILL_DATE_TIME or a venue-specific
		// value, also returns null.
		return null;
	}

	/// <summary>
	/// A report without a Side tag is read as Buy.
	/// </summary>
	public static OrderDirections GetOrderDirection(this ExecutionReport @this)
	{
		if (!@this.IsSetSide())
		{
			return OrderDirections.Buy;
		}
		// Only the BUY character maps to Buy. Every other side value, including sell-short
		// variants, becomes Sell.
		if (@this.Side.Obj == Side.BUY)
		{
			return OrderDirections.Buy;
		}
		return OrderDirections.Sell;
	}

	/// <summary>
	/// A report without OrdType throws, because the order type cannot be defaulted safely.
	/// </summary>
	public static OrderTypes GetOrderType(this ExecutionReport @this)
	{
		if (!@this.IsSetOrdType())
		{
			throw new InvalidOperationException("Failed to calculate order type, OrdType tag is missing");
		}
		char value = @this.OrdType.Obj;
		switch (value)
		{
			case OrdType.MARKET:
				{
					return OrderTypes.Market;
				}
			case OrdType.LIMIT:
				{
					return OrderTypes.Limit;
				}
			case OrdType.STOP:
				{
					return OrderTypes.Stop;
				}
			case OrdType.STOP_LIMIT:
				{
					return OrderTypes.StopLimit;
				}
		}
		// Any OrdType other than the four listed, FOREX_MARKET included, becomes
		// OrderTypes.Unknown.
		return OrderTypes.Unknown;
	}

	/// <summary>
	/// A missing Text tag gives an empty string, never null.
	/// </summary>
	public static string GetText(this ExecutionReport @this)
	{
		if (!@this.IsSetText())
		{
			return string.Empty;
		}
		return @this.Text.Obj;
	}

	/// <summary>
	/// An explicit Price tag always wins. Without it, market, stop and stop-limit orders report 0,
	/// and any other type, such as a limit order without Price, throws.
	/// </summary>
	public static decimal GetOrderPrice(this ExecutionReport @this)
	{
		if (@this.IsSetPrice())
		{
			return @this.Price.Obj;
		}
		// Market orders carry no limit price, so 0 stands in for "no price".
		if (@this.IsSetOrdType() && @this.OrdType.Obj == OrdType.MARKET)
		{
			return 0;
		}
		// Stop and stop-limit orders report 0 here, and their trigger level is read separately
		// through GetStopPrice.
		if (@this.IsSetOrdType() && (@this.OrdType.Obj == OrdType.STOP || @this.OrdType.Obj == OrdType.STOP_LIMIT))
		{
			return 0;
		}
		throw new InvalidOperationException("Failed to resolve order price");
	}

	/// <summary>
	/// LastPx only appears on fill reports, so calling this on a report without a fill throws.
	/// </summary>
	public static decimal GetLastPrice(this ExecutionReport @this)
	{
		if (!@this.IsSetLastPx())
		{
			throw new InvalidOperationException("Missing LastPx tag");
		}
		return @this.LastPx.Obj;
	}

	/// <summary>
	/// A missing StopPx gives 0, the same default GetOrderPrice uses for orders without a price.
	/// </summary>
	public static decimal GetStopPrice(this ExecutionReport @this)
	{
		if (!@this.IsSetStopPx())
		{
			return 0;
		}
		return @this.StopPx.Obj;
	}

	/// <summary>
	/// OrderID is the exchange-side id and must be present, otherwise the call throws.
	/// </summary>
	public static string GetOrderId(this ExecutionReport @this)
	{
		if (!@this.IsSetOrderID())
		{
			throw new InvalidOperationException("Missing OrderID");
		}
		return @this.OrderID.Obj;
	}

	/// <summary>
	/// Prefers OrigClOrdID over ClOrdID, the reverse of GetOrderNumber. On a cancel or replace
	/// report this gives the number of the order being changed, while GetOrderNumber gives the new
	/// request's number.
	/// </summary>
	public static long GetOrigOrderNumber(this ExecutionReport @this)
	{
		if (@this.IsSetOrigClOrdID())
		{
			// The client order id string is converted through ToLong, so ids are expected to hold
			// numeric order numbers.
			return @this.OrigClOrdID.Obj.ToLong();
		}
		if (@this.IsSetClOrdID())
		{
			return @this.ClOrdID.Obj.ToLong();
		}
		throw new InvalidOperationException("Missing id");
	}

	/// <summary>
	/// ExecID identifies each execution report and must be present, otherwise the call throws.
	/// </summary>
	public static string GetExecId(this ExecutionReport @this)
	{
		if (!@this.IsSetExecID())
		{
			throw new InvalidOperationException("ExecutionReport missing ExecId");
		}
		return @this.ExecID.Obj;
	}

	/// <summary>
	/// Prefers ClOrdID and falls back to OrigClOrdID. For a report with ClOrdID 12 and OrigClOrdID
	/// 10 it returns 12, while GetOrigOrderNumber returns 10.
	/// </summary>
	public static long GetOrderNumber(this ExecutionReport @this)
	{
		if (@this.IsSetClOrdID())
		{
			return @this.ClOrdID.Obj.ToLong();
		}
		if (@this.IsSetOrigClOrdID())
		{
			return @this.OrigClOrdID.Obj.ToLong();
		}
		throw new InvalidOperationException("Missing id");
	}

	/// <summary>
	/// OrderQty is a FIX decimal and is cast to int, so 150.7 becomes 150, and a value beyond the
	/// int range throws OverflowException.
	/// </summary>
	public static int GetOrderQuantity(this ExecutionReport @this)
	{
		if (!@this.IsSetOrderQty())
		{
			throw new InvalidOperationException("Missing total qty");
		}
		return (int)@this.OrderQty.Obj;
	}

	public static int? GetLeavesQuantity(this ExecutionReport @this, bool throwExceptionOnNull)
	{
		// LeavesQty takes priority over OrderQty minus CumQty when both are present. Without
		// LeavesQty, 100 ordered and 30 filled gives 70. The decimal-to-int cast drops any fraction
		// and throws OverflowException outside the int range.
		if (@this.IsSetLeavesQty())
		{
			return new int?((int)@this.LeavesQty.Obj);
		}
		if (@this.IsSetOrderQty() && @this.IsSetCumQty())
		{
			return new int?((int)(@this.OrderQty.Obj - @this.CumQty.Obj));
		}
		// OrdStatus '0' is FIX New. A new order with no LeavesQty or CumQty has filled nothing, so
		// the whole OrderQty is left.
		if (@this.IsSetOrdStatus() && @this.OrdStatus.Obj == '0' && @this.IsSetOrderQty())
		{
			return new int?((int)@this.OrderQty.Obj);
		}
		// When none of the three sources applies, the caller decides between an exception and a
		// null result.
		if (throwExceptionOnNull)
		{
			throw new InvalidOperationException("Cant calculate unexecuted qty");
		}
		return null;
	}

	/// <summary>
	/// LastQty is the size of this single fill. It is cast to int, which truncates the same way
	/// GetOrderQuantity does.
	/// </summary>
	public static int GetLastQuantity(this ExecutionReport @this)
	{
		if (!@this.IsSetLastQty())
		{
			throw new InvalidOperationException("Missing LastQty");
		}
		return (int)@this.LastQty.Obj;
	}

	/// <summary>
	/// Unlike GetOrigOrderNumber, there is no fallback to ClOrdID here. A cancel reject without
	/// OrigClOrdID throws.
	/// </summary>
	public static long GetCancelOrigOrderNumber(this OrderCancelReject @this)
	{
		if (!@this.IsSetOrigClOrdID())
		{
			throw new InvalidOperationException("Missing id");
		}
		return @this.OrigClOrdID.Obj.ToLong();
	}

	/// <summary>
	/// A missing reject text gives an empty string.
	/// </summary>
	public static string GetCancelText(this OrderCancelReject @this)
	{
		if (!@this.IsSetText())
		{
			return string.Empty;
		}
		return @this.Text.Obj;
	}

	/// <summary>
	/// Symbol (tag 55) is required for a security list entry, and its absence throws.
	/// </summary>
	public static string GetSymbol(this SecurityList.NoRelatedSymGroup @this)
	{
		if (!@this.IsSetSymbol())
		{
			throw new InvalidOperationException("Tag 55 is missing in SecurityReport.NoRelatedSymGroup");
		}
		return @this.Symbol.Obj;
	}

	/// <summary>
	/// Builds the same SecurityID-or-Symbol-plus-exchange key as the other key methods, so list
	/// entries can be matched with later reports for the same instrument.
	/// </summary>
	public static string GetSecurityListKey(this SecurityList.NoRelatedSymGroup @this)
	{
		if (@this.IsSetSecurityID())
		{
			return @this.SecurityID.Obj;
		}
		if (@this.IsSetSymbol() && @this.IsSetSecurityExchange())
		{
			return @this.Symbol.Obj + TextResolver.DecodeText(-1887952126) + @this.SecurityExchange.Obj;
		}
		throw new InvalidOperationException("Security identifier is missing");
	}

	/// <summary>
	/// SecurityDesc (tag 107) is required, and its absence throws.
	/// </summary>
	public static string GetSecurityDescription(this SecurityList.NoRelatedSymGroup @this)
	{
		if (!@this.IsSetSecurityDesc())
		{
			throw new InvalidOperationException("Tag 107 is missing in SecurityReport.NoRelatedSymGroup");
		}
		return @this.SecurityDesc.Obj;
	}

	/// <summary>
	/// SecurityExchange (tag 207) is required, and its absence throws.
	/// </summary>
	public static string GetSecurityExchange(this SecurityList.NoRelatedSymGroup @this)
	{
		if (!@this.IsSetSecurityExchange())
		{
			throw new InvalidOperationException("Tag 207 is missing in SecurityReport.NoRelatedSymGroup");
		}
		return @this.SecurityExchange.Obj;
	}

	/// <summary>
	/// A missing SecurityType defaults to Stock, as does any value not listed below.
	/// </summary>
	public static SecType GetListSecurityType(this SecurityList.NoRelatedSymGroup @this)
	{
		if (!@this.IsSetSecurityType())
		{
			return SecType.Stock;
		}
		string str = @this.SecurityType.Obj;
		switch (str)
		{
			// The exact string "CS" is Stock, while "COMMONSTOCK" and "SECURITY" are deliberately
			// mapped to Unknown. Matching is exact and case-sensitive.
			case "CS":
				return SecType.Stock;
			case "COMMONSTOCK":
			case "SECURITY":
				return SecType.Unknown;
			// Only this list reader recognises "FUT". GetDefinitionSecurityType has no such case
			// and returns Stock for it.
			case "FUT":
				return SecType.Future;
		}
		return SecType.Stock;
	}

	/// <summary>
	/// Same key rule as GetExecutionSecurityKey, applied to a SecurityDefinition.
	/// </summary>
	public static string GetDefinitionSecurityKey(this SecurityDefinition @this)
	{
		if (@this.IsSetSecurityID())
		{
			return @this.SecurityID.Obj;
		}
		if (@this.IsSetSymbol() && @this.IsSetSecurityExchange())
		{
			return @this.Symbol.Obj + TextResolver.DecodeText(-1887952126) + @this.SecurityExchange.Obj;
		}
		throw new InvalidOperationException("Security identifier is missing");
	}

	/// <summary>
	/// Same mapping as GetListSecurityType but without the "FUT" case, so futures definitions come
	/// back as Stock.
	/// </summary>
	public static SecType GetDefinitionSecurityType(this SecurityDefinition @this)
	{
		if (!@this.IsSetSecurityType())
		{
			return SecType.Stock;
		}
		string str = @this.SecurityType.Obj;
		switch (str)
		{
			case "CS":
				return SecType.Stock;
			case "COMMONSTOCK":
			case "SECURITY":
				return SecType.Unknown;
		}
		return SecType.Stock;
	}

	/// <summary>
	/// Reads a count from tag 911 first and from tag 393 second, and returns 0 when neither is
	/// present.
	/// </summary>
	public static int GetSecurityCount(this SecurityDefinition @this)
	{
		if (@this.IsSetField(911))
		{
			return @this.GetInt(911);
		}
		if (@this.IsSetField(393))
		{
			return @this.GetInt(393);
		}
		return 0;
	}

	/// <summary>
	/// Tag 5770 holds a fraction text. Only the part before the first space is used, and it is
	/// split on '/'. A value of "1/32 extra" gives 1 / 32 = 0.03125, and a missing tag gives 0.
	/// </summary>
	public static decimal GetFractionValue(this SecurityDefinition @this)
	{
		if (!@this.IsSetField(5770))
		{
			return 0;
		}
		string field = @this.GetField(5770);
		string[] array = field.Split(new char[]
		{
			' '
		})[0].Split(new char[]
		{
			'/'
		});
		// A text without '/' has no second element, so indexing it throws
		// IndexOutOfRangeException.
		return array[0].ToDecimal() / array[1].ToDecimal();
	}

	/// <summary>
	/// Tag 1146 gives the price factor from its first space-separated token. A missing tag gives 1,
	/// so multiplying by the result leaves prices unchanged.
	/// </summary>
	public static decimal GetPriceFactor(this SecurityDefinition @this)
	{
		if (!@this.IsSetField(1146))
		{
			return 1;
		}
		string field = @this.GetField(1146);
		return field.Split(new char[]
		{
			' '
		})[0].ToDecimal();
	}

	/// <summary>
	/// Resolve symbol with  contract
	/// </summary>
	public static string GetContractCode(this SecurityDefinition @this)
	{
		// Symbol is read before any check, so the definition must carry it.
		string text = @this.Symbol.Obj;
		if (!@this.IsSetMaturityMonthYear())
		{
			return text;
		}
		// MaturityMonthYear must be exactly six digits in yyyyMM form. Forms with a day or week
		// suffix throw FormatException.
		DateTime dateTime = DateTime.ParseExact(@this.MaturityMonthYear.Obj, "yyyyMM", CultureInfo.InvariantCulture);
		// The four-digit year is kept as text so that its last digit can be appended below.
		string str = dateTime.Year.ToString(CultureInfo.InvariantCulture);
		string str2 = string.Empty;
		// ParseExact guarantees a month from 1 to 12, so one of these cases always sets the month
		// code.
		switch (dateTime.Month)
		{
			case 1:
				{
					str2 = TextResolver.DecodeText(-1887953025);
					break;
				}
			case 2:
				{
					str2 = TextResolver.DecodeText(-1887953273);
					break;
				}
			case 3:
				{
					str2 = TextResolver.DecodeText(-1887953265);
					break;
				}
			case 4:
				{
					str2 = TextResolver.DecodeText(-1887953257);
					break;
				}
			case 5:
				{
					str2 = TextResolver.DecodeText(-1887953249);
					break;
				}
			case 6:
				{
					str2 = TextResolver.DecodeText(-1887953241);
					break;
				}
			case 7:
				{
					str2 = TextResolver.DecodeText(-1887953233);
					break;
				}
			case 8:
				{
					str2 = TextResolver.DecodeText(-1887953225);
					break;
				}
			case 9:
				{
					str2 = TextResolver.DecodeText(-1887953217);
					break;
				}
			case 10:
				{
					str2 = TextResolver.DecodeText(-1887953209);
					break;
				}
			case 11:
				{
					str2 = TextResolver.DecodeText(-1887946129);
					break;
				}
			case 12:
				{
					str2 = TextResolver.DecodeText(-1887953201);
					break;
				}
		}
		// The contract code is the symbol, then the month code, then the last digit of the year.
		// For a maturity of "202409" this is the symbol, the month-9 code, and "4".
		text = text + str2 + str.Substring(str.Length - 1, 1);
		return text;
	}

	/// <summary>
	/// Same key rule as the other key methods, applied to a full snapshot.
	/// </summary>
	public static string GetSnapshotSecurityKey(this MarketDataSnapshotFullRefresh @this)
	{
		if (@this.IsSetSecurityID())
		{
			return @this.SecurityID.Obj;
		}
		if (@this.IsSetSymbol() && @this.IsSetSecurityExchange())
		{
			return @this.Symbol.Obj + TextResolver.DecodeText(-1887952126) + @this.SecurityExchange.Obj;
		}
		throw new InvalidOperationException("Security identifier is missing");
	}

	/// <summary>
	/// MDEntryOriginator is compared as plain text. Only the exact strings "Buy" and "Sell" give a
	/// direction, and anything else or a missing tag gives Unknown.
	/// </summary>
	public static TradeDirection GetIncrementalEntryDirection(this MarketDataSnapshotFullRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetMDEntryOriginator())
		{
			return TradeDirection.Unknown;
		}
		string str = @this.MDEntryOriginator.Obj;
		switch (str)
		{
			case "Buy":
				return TradeDirection.Buy;
			case "Sell":
				return TradeDirection.Sell;
		}
		return TradeDirection.Unknown;
	}

	/// <summary>
	/// Both date and time must be present. The result is the date part plus the time of day, so
	/// 14:30:05 on a given date yields that date at 14:30:05.
	/// </summary>
	public static DateTime GetIncrementalEntryDateTime(this MarketDataSnapshotFullRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetMDEntryDate() || !@this.IsSetMDEntryTime())
		{
			return DateTime.MinValue;
		}
		DateTime obj = @this.MDEntryDate.Obj;
		DateTime timeOfDay = @this.MDEntryTime.Obj;
		return obj + timeOfDay.TimeOfDay;
	}

	/// <summary>
	/// Only BID maps to Bid. Every other MDEntryType, including offers and trades, is reported as
	/// Ask.
	/// </summary>
	public static MarketDataType GetIncrementalEntryType(this MarketDataSnapshotFullRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetMDEntryType())
		{
			throw new InvalidOperationException("MDEntryType is missing in NoMDEntriesGroup");
		}
		if (@this.MDEntryType.Obj == MDEntryType.BID)
		{
			return MarketDataType.Bid;
		}
		return MarketDataType.Ask;
	}

	/// <summary>
	/// A missing MDEntryPx gives 0 rather than an exception.
	/// </summary>
	public static decimal GetIncrementalEntryPrice(this MarketDataSnapshotFullRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetMDEntryPx())
		{
			return 0;
		}
		return @this.MDEntryPx.Obj;
	}

	/// <summary>
	/// A missing size gives 0. A fractional size is truncated by the int cast.
	/// </summary>
	public static int GetIncrementalEntrySize(this MarketDataSnapshotFullRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetMDEntrySize())
		{
			return 0;
		}
		return (int)@this.MDEntrySize.Obj;
	}

	/// <summary>
	/// QuoteEntryID is converted with ToLong, and a missing tag gives 0.
	/// </summary>
	public static long GetIncrementalEntryId(this MarketDataSnapshotFullRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetQuoteEntryID())
		{
			return 0L;
		}
		return @this.QuoteEntryID.Obj.ToLong();
	}

	/// <summary>
	/// Uses MDEntryPositionNo when present, then tag 1023, then 0.
	/// </summary>
	public static int GetIncrementalEntryPositionNo(this MarketDataSnapshotFullRefresh.NoMDEntriesGroup @this)
	{
		if (@this.IsSetMDEntryPositionNo())
		{
			return @this.MDEntryPositionNo.Obj;
		}
		if (@this.IsSetField(1023))
		{
			return @this.GetInt(1023);
		}
		return 0;
	}

	/// <summary>
	/// Same key rule as the snapshot version, read from a single incremental entry.
	/// </summary>
	public static string GetIncrementalSecurityKey(this MarketDataIncrementalRefresh.NoMDEntriesGroup @this)
	{
		if (@this.IsSetSecurityID())
		{
			return @this.SecurityID.Obj;
		}
		if (@this.IsSetSymbol() && @this.IsSetSecurityExchange())
		{
			return @this.Symbol.Obj + TextResolver.DecodeText(-1887952126) + @this.SecurityExchange.Obj;
		}
		throw new InvalidOperationException("Security identifier is missing");
	}

	public static TradeDirection GetIncrementalEntryDirection(this MarketDataIncrementalRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetMDEntryOriginator())
		{
			return TradeDirection.Unknown;
		}
		string str = @this.MDEntryOriginator.Obj;
		// This matches only "Buy" and "Sell" exactly, the same rule as the snapshot overload.
		switch (str)
		{
			case "Buy":
				return TradeDirection.Buy;
			case "Sell":
				return TradeDirection.Sell;
		}
		return TradeDirection.Unknown;
	}

	/// <summary>
	/// Same date-plus-time rule as the snapshot overload, returning DateTime.MinValue when either
	/// part is missing.
	/// </summary>
	public static DateTime GetIncrementalEntryDateTime(this MarketDataIncrementalRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetMDEntryDate() || !@this.IsSetMDEntryTime())
		{
			return DateTime.MinValue;
		}
		DateTime obj = @this.MDEntryDate.Obj;
		DateTime timeOfDay = @this.MDEntryTime.Obj;
		return obj + timeOfDay.TimeOfDay;
	}

	/// <summary>
	/// As in the snapshot overload, every type other than BID is reported as Ask.
	/// </summary>
	public static MarketDataType GetIncrementalEntryType(this MarketDataIncrementalRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetMDEntryType())
		{
			throw new InvalidOperationException("MDEntryType is missing in NoMDEntriesGroup");
		}
		if (@this.MDEntryType.Obj == MDEntryType.BID)
		{
			return MarketDataType.Bid;
		}
		return MarketDataType.Ask;
	}

	/// <summary>
	/// A missing MDEntryPx gives 0.
	/// </summary>
	public static decimal GetIncrementalEntryPrice(this MarketDataIncrementalRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetMDEntryPx())
		{
			return 0;
		}
		return @this.MDEntryPx.Obj;
	}

	/// <summary>
	/// A missing size gives 0, and a fractional size is truncated by the int cast.
	/// </summary>
	public static int GetIncrementalEntrySize(this MarketDataIncrementalRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetMDEntrySize())
		{
			return 0;
		}
		return (int)@this.MDEntrySize.Obj;
	}

	/// <summary>
	/// QuoteEntryID through ToLong, or 0 when absent.
	/// </summary>
	public static long GetIncrementalEntryId(this MarketDataIncrementalRefresh.NoMDEntriesGroup @this)
	{
		if (!@this.IsSetQuoteEntryID())
		{
			return 0L;
		}
		return @this.QuoteEntryID.Obj.ToLong();
	}

	/// <summary>
	/// Same fallback order as the snapshot overload: MDEntryPositionNo, then tag 1023, then 0.
	/// </summary>
	public static int GetIncrementalEntryPositionNo(this MarketDataIncrementalRefresh.NoMDEntriesGroup @this)
	{
		if (@this.IsSetMDEntryPositionNo())
		{
			return @this.MDEntryPositionNo.Obj;
		}
		if (@this.IsSetField(1023))
		{
			return @this.GetInt(1023);
		}
		return 0;
	}

	/// <summary>
	/// Three-way result: NEW gives true, CHANGE gives false, and any other action, DELETE included,
	/// gives null.
	/// </summary>
	public static bool? GetUpdateAction(this MarketDataIncrementalRefresh.NoMDEntriesGroup @this)
	{
		bool? result = null;
		// MDUpdateAction is read without an IsSet check, so the entry must carry it.
		char obj = @this.MDUpdateAction.Obj;
		if (obj != MDUpdateAction.NEW)
		{
			if (obj == MDUpdateAction.CHANGE)
			{
				result = false;
			}
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Same key rule as the execution and market data readers, applied to a position report.
	/// </summary>
	public static string GetPositionSecurityKey(this PositionReport @this)
	{
		if (@this.IsSetSecurityID())
		{
			return @this.SecurityID.Obj;
		}
		if (@this.IsSetSymbol() && @this.IsSetSecurityExchange())
		{
			return @this.Symbol.Obj + TextResolver.DecodeText(-1887952126) + @this.SecurityExchange.Obj;
		}
		throw new InvalidOperationException("Security identifier is missing");
	}

	/// <summary>
	/// Same key rule again, applied to a collateral report, so positions and collateral for one
	/// instrument produce the same key.
	/// </summary>
	public static string GetCollateralSecurityKey(this CollateralReport @this)
	{
		if (@this.IsSetSecurityID())
		{
			return @this.SecurityID.Obj;
		}
		if (@this.IsSetSymbol() && @this.IsSetSecurityExchange())
		{
			return @this.Symbol.Obj + TextResolver.DecodeText(-1887952126) + @this.SecurityExchange.Obj;
		}
		throw new InvalidOperationException("Security identifier is missing");
	}
}
