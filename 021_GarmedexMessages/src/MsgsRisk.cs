/*
 * Defines three wire messages: one entity's risk snapshot, per-user risk and profit/loss tied to a
 * symbol and feed, and a feed sanity check, all built on the shared Message field machinery. Every
 * class hands its type to Message.SetFieldIndex in a static constructor. It then moves its
 * Property fields through matching Get calls in Deserialize and Set calls in Serialize, keyed by
 * protected static index fields, always after the base class has handled its own part. Clear
 * resets the base first and then each field, and ToString renders a pipe-separated line for logs.
 * MsgRiskPnL also reads and writes a fixed-offset layout of 136 bytes after its base's part, and
 * copies some of its values into a DataRow.
 */
using System.Data;
using System;
using Garmedex.Messages;
using Garmedex.Types;

namespace Garmedex.Messages
{
	/// <summary>
	/// Carries one entity's risk snapshot: money and share counts as integers, ratios as doubles,
	/// times that go with the Max figures as DateTime, and a give-up identifier as a string; its
	/// type code is RISK_DATA.
	/// </summary>
	public class MsgRiskData:Message
	{
		/// <summary>
		/// Field indices used as keys by Get and Set; no code in this class assigns them, so they
		/// take whatever values Message.SetFieldIndex gives this type in the static constructor.
		/// </summary>
		protected static readonly int ENTITYID;
		protected static readonly int ENTITYTYPE;
		protected static readonly int OPENINGEQUITY;
		protected static readonly int BUYINGPOWER;
		protected static readonly int EXPOSURE;
		protected static readonly int CLOSEDPNL;
		protected static readonly int OPENPNL;
		protected static readonly int TOTALSHARES;
		protected static readonly int OPENSHARES;
		protected static readonly int OPENORDERS;
		protected static readonly int CANCELS;
		protected static readonly int OPTIONEXPOSURE;
		protected static readonly int SHORTOPTIONEXPOSURE;
		protected static readonly int LONGEXPOSURE;
		protected static readonly int SHORTEXPOSURE;
		protected static readonly int OPTIONS;
		protected static readonly int LONGEXPMOC;
		protected static readonly int SHORTEXPMOC;
		protected static readonly int MAXEXPOSURE;
		protected static readonly int MAXEXPTIME;
		protected static readonly int HOUSEPMR;
		protected static readonly int OCCREQ;
		protected static readonly int HOUSEPMRTYPE;
		protected static readonly int MAXOCCREQ;
		protected static readonly int MAXOCCTIME;
		protected static readonly int OCCRATIO;
		protected static readonly int MAXOCCRATIO;
		protected static readonly int MAXOCCRATIOTIME;
		protected static readonly int EXPRATIO;
		protected static readonly int MAXEXPRATIO;
		protected static readonly int MAXEXPRATIOTIME;
		protected static readonly int TRUEEXPOSURE;
		protected static readonly int TRUELONGEXPOSURE;
		protected static readonly int TRUESHORTEXPOSURE;
		protected static readonly int EXCESSBP;
		protected static readonly int GIVEUPMPID;
		protected static readonly int USERTYPE;
		protected static readonly int MAXGROSSLOSS;

		/// <summary>
		/// Each Property pairs with the upper-case index constant of the same name, so a new field
		/// needs a constant, a Property and a line in Deserialize, Serialize and Clear.
		/// </summary>
		public Property<int> EntityID;
		public Property<EntityType> EntityType;
		public Property<int> OpeningEquity;
		public Property<int> BuyingPower;
		public Property<int> Exposure;
		public Property<int> ClosedPnl;
		public Property<int> OpenPnl;
		public Property<int> TotalShares;
		public Property<int> OpenShares;
		public Property<int> OpenOrders;
		public Property<int> Cancels;
		public Property<int> OptionExposure;
		public Property<int> ShortOptionExposure;
		public Property<int> LongExposure;
		public Property<int> ShortExposure;
		public Property<int> Options;
		public Property<int> LongExpMOC;
		public Property<int> ShortExpMOC;
		public Property<int> MaxExposure;
		public Property<DateTime> MaxExpTime;
		public Property<int> HousePMR;
		public Property<int> OCCReq;
		public Property<int> HousePMRType;
		public Property<int> MaxOCCReq;
		public Property<DateTime> MaxOCCTime;
		public Property<double> OCCRatio;
		public Property<double> MaxOCCRatio;
		public Property<DateTime> MaxOCCRatioTime;
		public Property<double> ExpRatio;
		public Property<double> MaxExpRatio;
		public Property<DateTime> MaxExpRatioTime;
		public Property<int> TrueExposure;
		public Property<int> TrueLongExposure;
		public Property<int> TrueShortExposure;
		public Property<int> ExcessBP;
		public StringProperty GiveUpMPID;
		public Property<int> UserType;
		public Property<double> MaxGrossLoss;

		/// <summary>
		/// Runs once before the first instance is built or any static member is used, so the
		/// indices are registered before any Get or Set call.
		/// </summary>
		static MsgRiskData()
		{
			Message.SetFieldIndex(typeof(MsgRiskData));
		}

		/// <summary>
		/// The parameterless form builds an empty message to fill and send; the buffer forms pass
		/// the bytes straight to the base constructor, and these constructors read no field of this
		/// class themselves.
		/// </summary>
		public MsgRiskData() : base() { }
		public MsgRiskData(byte[] buffer, int offset) : base(buffer, offset) { }
		public MsgRiskData(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

		/// <summary>
		/// Keyed read: the base reads its own part of the buffer starting at index, then each Get
		/// looks up one field by its index and fills the Property passed by ref.
		/// </summary>
		public override void Deserialize(byte[] buffer, int index)
		{
			base.Deserialize(buffer, index);
			
			Get(ENTITYID, ref EntityID);
			Get(ENTITYTYPE, ref EntityType);
			Get(OPENINGEQUITY, ref OpeningEquity);
			Get(BUYINGPOWER, ref BuyingPower);
			Get(EXPOSURE, ref Exposure);
			Get(CLOSEDPNL, ref ClosedPnl);
			Get(OPENPNL, ref OpenPnl);
			Get(TOTALSHARES, ref TotalShares);
			Get(OPENSHARES, ref OpenShares);
			Get(OPENORDERS, ref OpenOrders);
			Get(CANCELS, ref Cancels);
			Get(OPTIONEXPOSURE, ref OptionExposure);
			Get(SHORTOPTIONEXPOSURE, ref ShortOptionExposure);
			Get(LONGEXPOSURE, ref LongExposure);
			Get(SHORTEXPOSURE, ref ShortExposure);
			Get(OPTIONS, ref Options);
			Get(LONGEXPMOC, ref LongExpMOC);
			Get(SHORTEXPMOC, ref ShortExpMOC);
			Get(MAXEXPOSURE, ref MaxExposure);
			Get(MAXEXPTIME, ref MaxExpTime);
			Get(HOUSEPMR, ref HousePMR);
			Get(OCCREQ, ref OCCReq);
			Get(HOUSEPMRTYPE, ref HousePMRType);
			Get(MAXOCCREQ, ref MaxOCCReq);
			Get(MAXOCCTIME, ref MaxOCCTime);
			Get(OCCRATIO, ref OCCRatio);
			Get(MAXOCCRATIO, ref MaxOCCRatio);
			Get(MAXOCCRATIOTIME, ref MaxOCCRatioTime);
			Get(EXPRATIO, ref ExpRatio);
			Get(MAXEXPRATIO, ref MaxExpRatio);
			Get(MAXEXPRATIOTIME, ref MaxExpRatioTime);
			Get(TRUEEXPOSURE, ref TrueExposure);
			Get(TRUELONGEXPOSURE, ref TrueLongExposure);
			Get(TRUESHORTEXPOSURE, ref TrueShortExposure);
			Get(EXCESSBP, ref ExcessBP);
			Get(GIVEUPMPID, ref GiveUpMPID);
			Get(USERTYPE, ref UserType);
			Get(MAXGROSSLOSS, ref MaxGrossLoss);
		}

		/// <summary>
		/// Keyed write: base.Serialize runs first for the base part, then each Set stores one
		/// Property under its index. Its field list mirrors Deserialize, so a field added to one
		/// but not the other will not survive a round trip.
		/// </summary>
		public override byte[] Serialize()
		{
			base.Serialize();
			
			Set(ENTITYID, EntityID);
			Set(ENTITYTYPE, EntityType);
			Set(OPENINGEQUITY, OpeningEquity);
			Set(BUYINGPOWER, BuyingPower);
			Set(EXPOSURE, Exposure);
			Set(CLOSEDPNL, ClosedPnl);
			Set(OPENPNL, OpenPnl);
			Set(TOTALSHARES, TotalShares);
			Set(OPENSHARES, OpenShares);
			Set(OPENORDERS, OpenOrders);
			Set(CANCELS, Cancels);
			Set(OPTIONEXPOSURE, OptionExposure);
			Set(SHORTOPTIONEXPOSURE, ShortOptionExposure);
			Set(LONGEXPOSURE, LongExposure);
			Set(SHORTEXPOSURE, ShortExposure);
			Set(OPTIONS, Options);
			Set(LONGEXPMOC, LongExpMOC);
			Set(SHORTEXPMOC, ShortExpMOC);
			Set(MAXEXPOSURE, MaxExposure);
			Set(MAXEXPTIME, MaxExpTime);
			Set(HOUSEPMR, HousePMR);
			Set(OCCREQ, OCCReq);
			Set(HOUSEPMRTYPE, HousePMRType);
			Set(MAXOCCREQ, MaxOCCReq);
			Set(MAXOCCTIME, MaxOCCTime);
			Set(OCCRATIO, OCCRatio);
			Set(MAXOCCRATIO, MaxOCCRatio);
			Set(MAXOCCRATIOTIME, MaxOCCRatioTime);
			Set(EXPRATIO, ExpRatio);
			Set(MAXEXPRATIO, MaxExpRatio);
			Set(MAXEXPRATIOTIME, MaxExpRatioTime);
			Set(TRUEEXPOSURE, TrueExposure);
			Set(TRUELONGEXPOSURE, TrueLongExposure);
			Set(TRUESHORTEXPOSURE, TrueShortExposure);
			Set(EXCESSBP, ExcessBP);
			Set(GIVEUPMPID, GiveUpMPID);
			Set(USERTYPE, UserType);
			Set(MAXGROSSLOSS, MaxGrossLoss);

			// Returns the Data buffer held by the base class once all Set calls have run.
			return Data;
		}

		/// <summary>
		/// Resets the base part and then every field listed here, so a cleared instance can be
		/// reused for another message.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			
			EntityID.Clear();
			EntityType.Clear();
			OpeningEquity.Clear();
			BuyingPower.Clear();
			Exposure.Clear();
			ClosedPnl.Clear();
			OpenPnl.Clear();
			TotalShares.Clear();
			OpenShares.Clear();
			OpenOrders.Clear();
			Cancels.Clear();
			OptionExposure.Clear();
			ShortOptionExposure.Clear();
			LongExposure.Clear();
			ShortExposure.Clear();
			Options.Clear();
			LongExpMOC.Clear();
			ShortExpMOC.Clear();
			MaxExposure.Clear();
			MaxExpTime.Clear();
			HousePMR.Clear();
			OCCReq.Clear();
			HousePMRType.Clear();
			MaxOCCReq.Clear();
			MaxOCCTime.Clear();
			OCCRatio.Clear();
			MaxOCCRatio.Clear();
			MaxOCCRatioTime.Clear();
			ExpRatio.Clear();
			MaxExpRatio.Clear();
			MaxExpRatioTime.Clear();
			TrueExposure.Clear();
			TrueLongExposure.Clear();
			TrueShortExposure.Clear();
			ExcessBP.Clear();
			GiveUpMPID.Clear();
			UserType.Clear();
			MaxGrossLoss.Clear();
		}

		/// <summary>
		/// One pipe-separated log line whose labels differ from the field names; for example,
		/// OptionExposure prints as LongOptExp and LongExpMOC as LongMOCExp.
		/// </summary>
		public override string ToString()
		{
			return "RISKDATA:|EntID=" + EntityID + "|EntType=" + EntityType + "|OpenEQ=" + OpeningEquity + "|BP=" + BuyingPower + "|Exp=" + Exposure
				+ "|ClP&L=" + ClosedPnl + "|OpenP&L=" + OpenPnl + "|TotShares=" + TotalShares + "|OpenShares=" + OpenShares
				+ "|OpenOrd=" + OpenOrders + "|Cancels=" + Cancels + "|LongOptExp=" + OptionExposure + "|ShortOptExp=" + ShortOptionExposure
				+ "|LongExp=" + LongExposure + "|ShortExp=" + ShortExposure + "|Options=" + Options + "|LongMOCExp=" + LongExpMOC + "|ShortMOCExp=" + ShortExpMOC
				+ "|MaxExp=" + MaxExposure + "|MaxExpTime=" + MaxExpTime + "|HousePMR=" + HousePMR + "|HousePMRType=" + HousePMRType
				+ "|OCCReq=" + OCCReq + "|MaxOCCReq=" + MaxOCCReq + "|MaxOCCTime=" + MaxOCCTime + "|OCCRat=" + OCCRatio + "|MaxOCCRat=" + MaxOCCRatio
				+ "|MaxOCCRatTime=" + MaxOCCRatioTime + "|ExpRat=" + ExpRatio + "|MaxExpRat=" + MaxExpRatio + "|MaxExpRatTime=" + MaxExpRatioTime
				+ "|TrueExp=" + TrueExposure + "|TrueLongExp=" + TrueLongExposure + "|TrueShortExp=" + TrueShortExposure + "|ExcessBP=" + ExcessBP + "|GiveUpMPID=" + GiveUpMPID;
		}

		/// <summary>
		/// Fixed for every instance, so callers can route on it without reading any field.
		/// </summary>
		public override CS_MESSAGE Type
		{
			get { return CS_MESSAGE.RISK_DATA; }
		}

	}

	/// <summary>
	/// Per-user risk and profit/loss figures on top of MsgFeedSymbolBase's symbol and feed. It
	/// holds the same figures as MsgRiskData, except that UserId and AccountID take the place of
	/// the entity fields and UserType and MaxGrossLoss are not carried. Its type code is RISK_PNL.
	/// </summary>
	public class MsgRiskPnL : MsgFeedSymbolBase
	{
		/// <summary>
		/// Keyed-layout indices, separate from those of MsgRiskData even where the names match,
		/// because static fields belong to each class; they are filled only through the static
		/// constructor's SetFieldIndex call.
		/// </summary>
		protected static readonly int USERID;
		protected static readonly int OPENINGEQUITY;
		protected static readonly int BUYINGPOWER;
		protected static readonly int EXPOSURE;
		protected static readonly int CLOSEDPNL;
		protected static readonly int OPENPNL;
		protected static readonly int TOTALSHARES;
		protected static readonly int OPENSHARES;
		protected static readonly int OPENORDERS;
		protected static readonly int CANCELS;
		protected static readonly int OPTIONEXPOSURE;
		protected static readonly int SHORTOPTIONEXPOSURE;
		protected static readonly int LONGEXPOSURE;
		protected static readonly int SHORTEXPOSURE;
		protected static readonly int OPTIONS;
		protected static readonly int LONGEXPMOC;
		protected static readonly int SHORTEXPMOC;
		protected static readonly int MAXEXPOSURE;
		protected static readonly int MAXEXPTIME;
		protected static readonly int HOUSEPMR;
		protected static readonly int OCCREQ;
		protected static readonly int HOUSEPMRTYPE;
		protected static readonly int MAXOCCREQ;
		protected static readonly int MAXOCCTIME;
		protected static readonly int OCCRATIO;
		protected static readonly int MAXOCCRATIO;
		protected static readonly int MAXOCCRATIOTIME;
		protected static readonly int EXPRATIO;
		protected static readonly int MAXEXPRATIO;
		protected static readonly int MAXEXPRATIOTIME;
		protected static readonly int TRUEEXPOSURE;
		protected static readonly int TRUELONGEXPOSURE;
		protected static readonly int TRUESHORTEXPOSURE;
		protected static readonly int EXCESSBP;
		protected static readonly int GIVEUPMPID;
		protected static readonly int ACCOUNTID;

		/// <summary>
		/// GiveUpMPID and AccountID exist only in the keyed layout; the fixed 136-byte layout stops
		/// at ExcessBP.
		/// </summary>
		public Property<int> UserId;
		public Property<int> OpeningEquity;
		public Property<int> BuyingPower;
		public Property<int> Exposure;
		public Property<int> ClosedPnl;
		public Property<int> OpenPnl;
		public Property<int> TotalShares;
		public Property<int> OpenShares;
		public Property<int> OpenOrders;
		public Property<int> Cancels;
		public Property<int> OptionExposure;
		public Property<int> ShortOptionExposure;
		public Property<int> LongExposure;
		public Property<int> ShortExposure;
		public Property<int> Options;
		public Property<int> LongExpMOC;
		public Property<int> ShortExpMOC;
		public Property<int> MaxExposure;
		public Property<DateTime> MaxExpTime;
		public Property<int> HousePMR;
		public Property<int> OCCReq;
		public Property<int> HousePMRType;
		public Property<int> MaxOCCReq;
		public Property<DateTime> MaxOCCTime;
		public Property<double> OCCRatio;
		public Property<double> MaxOCCRatio;
		public Property<DateTime> MaxOCCRatioTime;
		public Property<double> ExpRatio;
		public Property<double> MaxExpRatio;
		public Property<DateTime> MaxExpRatioTime;
		public Property<int> TrueExposure;
		public Property<int> TrueLongExposure;
		public Property<int> TrueShortExposure;
		public Property<int> ExcessBP;
		public StringProperty GiveUpMPID;
		public Property<int> AccountID;

		/// <summary>
		/// Copies some of the figures into a DataRow after the base class writes its own columns.
		/// The row's table must already have every column named here, because the DataRow indexer
		/// throws ArgumentException for an unknown column name.
		/// </summary>
		public override void Populate(DataRow r)
		{
			base.Populate(r);
			r["userid"] = UserId.Value;
			r["openingeq"] = OpeningEquity.Value;
			r["exposure"] = Exposure.Value;
			r["closedpnl"] = ClosedPnl.Value;
			r["openpnl"] = OpenPnl.Value;
			r["totalshares"] = TotalShares.Value;
			r["openshares"] = OpenShares.Value;
			r["openorders"] = OpenOrders.Value;
			r["cancels"] = Cancels.Value;
			r["optionexp"] = OptionExposure.Value;
			r["shortoptexp"] = ShortOptionExposure.Value;
			r["longexp"] = LongExposure.Value;
			r["shortexp"] = ShortExposure.Value;
			r["maxexp"] = MaxExposure.Value;
			r["housepmr"] = HousePMR.Value;
			r["occreq"] = OCCReq.Value;
			r["trueexp"] = TrueExposure.Value;
		}

		/// <summary>
		/// Registers this class's indices once, before any instance is built or any static member
		/// is used.
		/// </summary>
		static MsgRiskPnL()
		{
			Message.SetFieldIndex(typeof(MsgRiskPnL));
		}

		public MsgRiskPnL() : base() { }
		public MsgRiskPnL(byte[] buffer, int offset) : base(buffer, offset) { }
		public MsgRiskPnL(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

		/// <summary>
		/// Keyed read: the base class reads its part first, then each Get fills one field by index,
		/// ending with GiveUpMPID and AccountID, which the fixed layout does not carry.
		/// </summary>
		public override void Deserialize(byte[] buffer, int index)
		{
			base.Deserialize(buffer, index);

			Get(USERID, ref UserId);
			Get(OPENINGEQUITY, ref OpeningEquity);
			Get(BUYINGPOWER, ref BuyingPower);
			Get(EXPOSURE, ref Exposure);
			Get(CLOSEDPNL, ref ClosedPnl);
			Get(OPENPNL, ref OpenPnl);
			Get(TOTALSHARES, ref TotalShares);
			Get(OPENSHARES, ref OpenShares);
			Get(OPENORDERS, ref OpenOrders);
			Get(CANCELS, ref Cancels);
			Get(OPTIONEXPOSURE, ref OptionExposure);
			Get(SHORTOPTIONEXPOSURE, ref ShortOptionExposure);
			Get(LONGEXPOSURE, ref LongExposure);
			Get(SHORTEXPOSURE, ref ShortExposure);
			Get(OPTIONS, ref Options);
			Get(LONGEXPMOC, ref LongExpMOC);
			Get(SHORTEXPMOC, ref ShortExpMOC);
			Get(MAXEXPOSURE, ref MaxExposure);
			Get(MAXEXPTIME, ref MaxExpTime);
			Get(HOUSEPMR, ref HousePMR);
			Get(OCCREQ, ref OCCReq);
			Get(HOUSEPMRTYPE, ref HousePMRType);
			Get(MAXOCCREQ, ref MaxOCCReq);
			Get(MAXOCCTIME, ref MaxOCCTime);
			Get(OCCRATIO, ref OCCRatio);
			Get(MAXOCCRATIO, ref MaxOCCRatio);
			Get(MAXOCCRATIOTIME, ref MaxOCCRatioTime);
			Get(EXPRATIO, ref ExpRatio);
			Get(MAXEXPRATIO, ref MaxExpRatio);
			Get(MAXEXPRATIOTIME, ref MaxExpRatioTime);
			Get(TRUEEXPOSURE, ref TrueExposure);
			Get(TRUELONGEXPOSURE, ref TrueLongExposure);
			Get(TRUESHORTEXPOSURE, ref TrueShortExposure);
			Get(EXCESSBP, ref ExcessBP);
			Get(GIVEUPMPID, ref GiveUpMPID);
			Get(ACCOUNTID, ref AccountID);
		}

		/// <summary>
		/// Fixed-offset read: after the base reads its part, this class's 34 four-byte slots start
		/// at index + base.OldSize(vTable) and run for 136 bytes, matching the OldSize override
		/// below. The buffer must hold at least that many bytes past os, or BitConverter throws.
		/// </summary>
		public override void Deserialize(byte[] buff, int index, bool vTable)
		{
			base.Deserialize(buff, index, vTable);
			// base.OldSize is used rather than the override, which already adds this class's own
			// 136 bytes. For example, with a 40-byte base part and index 0, UserId is read at 40
			// and ExcessBP at 172.
			int os = index + base.OldSize(vTable);
			// Each int is decoded by BitConverter in the byte order of the running machine and
			// assigned to its Property through a conversion from int.
			UserId = BitConverter.ToInt32(buff, os);
			OpeningEquity = BitConverter.ToInt32(buff, os + 4);
			BuyingPower = BitConverter.ToInt32(buff, os + 8);
			Exposure = BitConverter.ToInt32(buff, os + 12);
			ClosedPnl = BitConverter.ToInt32(buff, os + 16);
			OpenPnl = BitConverter.ToInt32(buff, os + 20);
			TotalShares = BitConverter.ToInt32(buff, os + 24);
			OpenShares = BitConverter.ToInt32(buff, os + 28);
			OpenOrders = BitConverter.ToInt32(buff, os + 32);
			Cancels = BitConverter.ToInt32(buff, os + 36);
			OptionExposure = BitConverter.ToInt32(buff, os + 40);
			ShortOptionExposure = BitConverter.ToInt32(buff, os + 44);
			LongExposure = BitConverter.ToInt32(buff, os + 48);
			ShortExposure = BitConverter.ToInt32(buff, os + 52);
			Options = BitConverter.ToInt32(buff, os + 56);
			LongExpMOC = BitConverter.ToInt32(buff, os + 60);
			ShortExpMOC = BitConverter.ToInt32(buff, os + 64);
			MaxExposure = BitConverter.ToInt32(buff, os + 68);
			// Times are stored as a 32-bit integer and turned into a DateTime by
			// Helpers.ToDateTime; OldSetDateTime in ToByteArray must write the matching encoding
			// for a round trip to hold.
			MaxExpTime = (Property<DateTime>)Helpers.ToDateTime(BitConverter.ToInt32(buff, os + 72));
			HousePMR = BitConverter.ToInt32(buff, os + 76);
			OCCReq = BitConverter.ToInt32(buff, os + 80);
			HousePMRType = BitConverter.ToInt32(buff, os + 84);
			MaxOCCReq = BitConverter.ToInt32(buff, os + 88);
			MaxOCCTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, os + 92));
			// Ratios take four bytes as a float and are widened to double here, so they keep only
			// float precision even though the Property holds a double.
			OCCRatio = (double)BitConverter.ToSingle(buff, 96 + os);
			MaxOCCRatio = (double)BitConverter.ToSingle(buff, 100 + os);
			MaxOCCRatioTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, os + 104));
			ExpRatio = (double)BitConverter.ToSingle(buff, 108 + os);
			MaxExpRatio = (double)BitConverter.ToSingle(buff, 112 + os);
			MaxExpRatioTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, os + 116));
			TrueExposure = BitConverter.ToInt32(buff, os + 120);
			TrueLongExposure = BitConverter.ToInt32(buff, os + 124);
			TrueShortExposure = BitConverter.ToInt32(buff, os + 128);
			ExcessBP = BitConverter.ToInt32(buff, os + 132);
			
		}

		/// <summary>
		/// Keyed write in the same field order as the keyed read, including GiveUpMPID and
		/// AccountID, after base.Serialize has written the base part.
		/// </summary>
		public override byte[] Serialize()
		{
			base.Serialize();

			Set(USERID, UserId);
			Set(OPENINGEQUITY, OpeningEquity);
			Set(BUYINGPOWER, BuyingPower);
			Set(EXPOSURE, Exposure);
			Set(CLOSEDPNL, ClosedPnl);
			Set(OPENPNL, OpenPnl);
			Set(TOTALSHARES, TotalShares);
			Set(OPENSHARES, OpenShares);
			Set(OPENORDERS, OpenOrders);
			Set(CANCELS, Cancels);
			Set(OPTIONEXPOSURE, OptionExposure);
			Set(SHORTOPTIONEXPOSURE, ShortOptionExposure);
			Set(LONGEXPOSURE, LongExposure);
			Set(SHORTEXPOSURE, ShortExposure);
			Set(OPTIONS, Options);
			Set(LONGEXPMOC, LongExpMOC);
			Set(SHORTEXPMOC, ShortExpMOC);
			Set(MAXEXPOSURE, MaxExposure);
			Set(MAXEXPTIME, MaxExpTime);
			Set(HOUSEPMR, HousePMR);
			Set(OCCREQ, OCCReq);
			Set(HOUSEPMRTYPE, HousePMRType);
			Set(MAXOCCREQ, MaxOCCReq);
			Set(MAXOCCTIME, MaxOCCTime);
			Set(OCCRATIO, OCCRatio);
			Set(MAXOCCRATIO, MaxOCCRatio);
			Set(MAXOCCRATIOTIME, MaxOCCRatioTime);
			Set(EXPRATIO, ExpRatio);
			Set(MAXEXPRATIO, MaxExpRatio);
			Set(MAXEXPRATIOTIME, MaxExpRatioTime);
			Set(TRUEEXPOSURE, TrueExposure);
			Set(TRUELONGEXPOSURE, TrueLongExposure);
			Set(TRUESHORTEXPOSURE, TrueShortExposure);
			Set(EXCESSBP, ExcessBP);
			Set(GIVEUPMPID, GiveUpMPID);
			Set(ACCOUNTID, AccountID);
			return Data;
		}
		/// <summary>
		/// Fixed-offset write, the counterpart of the three-argument Deserialize: it takes the
		/// base's byte array and fills this class's slots at the same offsets. Any offset change
		/// must be made here, in that reader and in OldSize.
		/// </summary>
		public override byte[] ToByteArray(bool vTable)
		{
			byte[] d = base.ToByteArray(vTable);
			// Unlike the reader, no start index is added, because positions count from the start
			// of d; d must hold the 136 bytes past os.
			int os = base.OldSize(vTable);
			OldSetInt(d, UserId, os);
			OldSetInt(d, OpeningEquity, os + 4);
			OldSetInt(d, BuyingPower, os + 8);
			OldSetInt(d, Exposure, os + 12);
			OldSetInt(d, ClosedPnl, os + 16);
			OldSetInt(d, OpenPnl, os + 20);
			OldSetInt(d, TotalShares, os + 24);
			OldSetInt(d, OpenShares, os + 28);
			OldSetInt(d, OpenOrders, os + 32);
			OldSetInt(d, Cancels, os + 36);
			OldSetInt(d, OptionExposure, os + 40);
			OldSetInt(d, ShortOptionExposure, os + 44);
			OldSetInt(d, LongExposure, os + 48);
			OldSetInt(d, ShortExposure, os + 52);
			OldSetInt(d, Options, os + 56);
			OldSetInt(d, LongExpMOC, os + 60);
			OldSetInt(d, ShortExpMOC, os + 64);
			OldSetInt(d, MaxExposure, os + 68);
			OldSetDateTime(d, MaxExpTime, os + 72);
			OldSetInt(d, HousePMR, os + 76);
			OldSetInt(d, OCCReq, os + 80);
			OldSetInt(d, HousePMRType, os + 84);
			OldSetInt(d, MaxOCCReq, os + 88);
			OldSetDateTime(d, MaxOCCTime, os + 92);
			// Ratios are narrowed from double to float to fit four bytes; for example, 0.1 written
			// here comes back from the reader as about 0.10000000149 rather than 0.1.
			OldSetFloat(d, (float)OCCRatio, os + 96);
			OldSetFloat(d, (float)MaxOCCRatio, os + 100);
			OldSetDateTime(d, MaxOCCRatioTime, os + 104);
			OldSetFloat(d, (float)ExpRatio, os + 108);
			OldSetFloat(d, (float)MaxExpRatio, 112 + os);
			OldSetDateTime(d, MaxExpRatioTime, os + 116);
			OldSetInt(d, TrueExposure, os + 120);
			OldSetInt(d, TrueLongExposure, os + 124);
			OldSetInt(d, TrueShortExposure, os + 128);
			OldSetInt(d, ExcessBP, os + 132);

			return d;
		}

		/// <summary>
		/// Resets the base part, then each field, including the two that only the keyed layout
		/// carries.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			UserId.Clear();
			OpeningEquity.Clear();
			BuyingPower.Clear();
			Exposure.Clear();
			ClosedPnl.Clear();
			OpenPnl.Clear();
			TotalShares.Clear();
			OpenShares.Clear();
			OpenOrders.Clear();
			Cancels.Clear();
			OptionExposure.Clear();
			ShortOptionExposure.Clear();
			LongExposure.Clear();
			ShortExposure.Clear();
			Options.Clear();
			LongExpMOC.Clear();
			ShortExpMOC.Clear();
			MaxExposure.Clear();
			MaxExpTime.Clear();
			HousePMR.Clear();
			OCCReq.Clear();
			HousePMRType.Clear();
			MaxOCCReq.Clear();
			MaxOCCTime.Clear();
			OCCRatio.Clear();
			MaxOCCRatio.Clear();
			MaxOCCRatioTime.Clear();
			ExpRatio.Clear();
			MaxExpRatio.Clear();
			MaxExpRatioTime.Clear();
			TrueExposure.Clear();
			TrueLongExposure.Clear();
			TrueShortExposure.Clear();
			ExcessBP.Clear();
			GiveUpMPID.Clear();
			AccountID.Clear();
		}

		/// <summary>
		/// Log line that puts user, symbol and feed name ahead of the same figures MsgRiskData
		/// prints, and ends with the account id.
		/// </summary>
		public override string ToString()
		{
			
			return "RISKP&L:|UserID=" + UserId + "|Sym=" + Symbol + "|Feed=" + feed() 
				+ "|OpenEQ=" + OpeningEquity + "|BP=" + BuyingPower + "|Exp=" + Exposure
				+ "|ClP&L=" + ClosedPnl + "|OpenP&L=" + OpenPnl + "|TotShares=" + TotalShares + "|OpenShares=" + OpenShares
				+ "|OpenOrd=" + OpenOrders + "|Cancels=" + Cancels + "|LongOptExp=" + OptionExposure + "|ShortOptExp=" + ShortOptionExposure
				+ "|LongExp=" + LongExposure + "|ShortExp=" + ShortExposure + "|Options=" + Options + "|LongMOCExp=" + LongExpMOC + "|ShortMOCExp=" + ShortExpMOC
				+ "|MaxExp=" + MaxExposure + "|MaxExpTime=" + MaxExpTime + "|HousePMR=" + HousePMR + "|HousePMRType=" + HousePMRType
				+ "|OCCReq=" + OCCReq + "|MaxOCCReq=" + MaxOCCReq + "|MaxOCCTime=" + MaxOCCTime + "|OCCRat=" + OCCRatio + "|MaxOCCRat=" + MaxOCCRatio
				+ "|MaxOCCRatTime=" + MaxOCCRatioTime + "|ExpRat=" + ExpRatio + "|MaxExpRat=" + MaxExpRatio + "|MaxExpRatTime=" + MaxExpRatioTime
				+ "|TrueExp=" + TrueExposure + "|TrueLongExp=" + TrueLongExposure + "|TrueShortExp=" + TrueShortExposure + "|ExcessBP=" + ExcessBP + "|GiveUpMPID=" + GiveUpMPID
				+ "|AcctID=" + AccountID;
		}

		/// <summary>
		/// Fixed for every instance, so callers can route on it without reading any field.
		/// </summary>
		public override CS_MESSAGE Type
		{
			get { return CS_MESSAGE.RISK_PNL; }
		}
		/// <summary>
		/// Size of the fixed layout: the base's size plus 34 four-byte slots, 136 bytes, which must
		/// equal the last offset used above plus four (132 + 4).
		/// </summary>
		protected override int OldSize(bool vTable)
		{
			return base.OldSize(vTable) + 136;
		}
		/// <summary>
		/// Returns the feed as the name of a FeedId value, using the value 0 when FeedID is unset;
		/// as with Enum.ToString, a number with no matching member prints as its digits.
		/// </summary>
		protected string feed()
		{
			if (!FeedID.IsSet)
				return ((FeedId)0).ToString();
			else
				return ((FeedId)FeedID.Value).ToString();
		}
	}
    /// <summary>
    /// Check message carrying a feed, a time, an error flag, an address, a timeout in seconds and
    /// an error text; its type code is SANITYCHECK, but its log lines start with HEARTBEAT.
    /// </summary>
    public class MsgSanityCheck : Message
    {
        protected static readonly int FEEDID;
        protected static readonly int TIME;
        protected static readonly int ISERROR;
        protected static readonly int IPADDRESS;
        protected static readonly int TIMEOUTSECONDS;
        protected static readonly int SANITYCHECKERROR;

        /// <summary>
        /// FeedID here is declared as the FeedId enum itself, so printing it needs no cast, unlike
        /// feed() in MsgRiskPnL.
        /// </summary>
        public Property<FeedId> FeedID;
        public Property<DateTime> Time;
        public Property<bool> IsError;
        public StringProperty IPAddress;
        public Property<uint> TimeoutSeconds;
        public StringProperty SanityCheckError;

        /// <summary>
        /// Registers this class's indices once before first use, as the other two classes do.
        /// </summary>
        static MsgSanityCheck() {
            Message.SetFieldIndex(typeof(MsgSanityCheck));
        }

        public MsgSanityCheck() : base() { }
        public MsgSanityCheck(byte[] buffer, int offset) : base(buffer, offset) { }
        public MsgSanityCheck(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

        /// <summary>
        /// Keyed read of the six fields after the base has read its part.
        /// </summary>
        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(FEEDID, ref FeedID);
            Get(TIME, ref Time);
            Get(ISERROR, ref IsError);
            Get(IPADDRESS, ref IPAddress);
            Get(TIMEOUTSECONDS, ref TimeoutSeconds);
            Get(SANITYCHECKERROR, ref SanityCheckError);
        }

        /// <summary>
        /// The fixed-offset form reads only the base part; this class's fields have no positions in
        /// that layout, so they keep whatever values they held before the call.
        /// </summary>
        public override void Deserialize(byte[] buff, int index, bool vTable) {
            base.Deserialize(buff, index, vTable);
        }

        /// <summary>
        /// Keyed write of the same six fields in the order Deserialize reads them, returning the
        /// base's Data buffer.
        /// </summary>
        public override byte[] Serialize()
        {
            base.Serialize();

            Set(FEEDID, FeedID);
            Set(TIME, Time);
            Set(ISERROR, IsError);
            Set(IPADDRESS, IPAddress);
            Set(TIMEOUTSECONDS, TimeoutSeconds);
            Set(SANITYCHECKERROR, SanityCheckError);

            return this.Data;           
        }

        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.SANITYCHECK; }
        }

        /// <summary>
        /// Resets the base part, then each of the six fields, so the instance can be reused.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            FeedID.Clear();
            Time.Clear();
            IsError.Clear();
            IPAddress.Clear();
            TimeoutSeconds.Clear();
            SanityCheckError.Clear();
        }

        /// <summary>
        /// Pipe-separated log line; FeedID, Time and IsError print through their Property ToString.
        /// </summary>
        public override string ToString()
        {
            return "HEARTBEAT|FEED:" + FeedID.ToString() + "|TIME:" + Time.ToString()
                + "|ISERROR:" + IsError.ToString() + "|IPADDRESS:" + IPAddress
                + "|TIMEOUT:" + TimeoutSeconds + "|SANITYCHECKERROR:" + SanityCheckError;
        }
    }
}
