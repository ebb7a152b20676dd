/*
 * Describes a subscribe or unsubscribe request for a symbol, built on MsgFeedSymbolBase. Besides
 * the type, flags and change mask, it carries filters for price, volume, spread and net change.
 * The indexed path (Serialize and the two-argument Deserialize) keeps every value at its full type
 * width. The fixed path (ToByteArray and the vTable Deserialize) packs the ten values into 40
 * bytes of 4-byte slots after the base block, storing the double filters as single-precision
 * floats. Equals and GetHashCode match requests by subscription type, symbol and subscribe flag,
 * and Clear readies the object for reuse.
 */
#region Using Directives

using System;
using Garmedex.Types;

#endregion

namespace Garmedex.Messages
{
	public class MsgSubscribe : MsgFeedSymbolBase
	{
		protected static readonly int	SUBSCRIBE;
		protected static readonly int	SUBSCRIPTIONTYPE;
		protected static readonly int	FLAGS;
		protected static readonly int	CHANGEMASK;
		protected static readonly int	PRICEFROM;
		protected static readonly int	PRICETO;
		protected static readonly int	VOLUMEFROM;
		protected static readonly int	SPREADTO;
		protected static readonly int	NETCHANGEFROM;
		protected static readonly int	NETCHANGETO;

		public Property<bool> Subscribe;
		public Property<SubscribeType> SubscriptionType;
		public Property<int> Flags;
		public Property<int> ChangeMask;
		public Property<double>	PriceFrom;
		public Property<double>	PriceTo;
		public Property<uint>	VolumeFrom;
		public Property<double>	SpreadTo;
		public Property<double> NetChangeFrom;
		public Property<double> NetChangeTo;


		static MsgSubscribe()
		{
			SetFieldIndex(typeof(MsgSubscribe));
		}

		#region Constructor / Destructor

		/// <summary>
		/// Constructor
		/// </summary>
		public MsgSubscribe()
		{
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		public MsgSubscribe(Byte[] buffer, Int32 offset) : base(buffer, offset)
		{
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		public MsgSubscribe(Byte[] buffer, Int32 index, Boolean vTable)
			: base(buffer, index, vTable) { }

		#endregion // Constructor / Destructor


		public override Boolean Equals(Object obj)
		{
			// base.Equals runs first, so the casts to MsgSubscribe are reached only after it
			// returns true. The filter fields take no part here, so two requests that differ only
			// in price range compare equal.
			return	base.Equals(obj) &&
				SubscriptionType.Equals(((MsgSubscribe) obj).SubscriptionType) &&
				Symbol.Equals(((MsgSubscribe) obj).Symbol) &&
				Subscribe.Equals(((MsgSubscribe) obj).Subscribe);
		}

		public override Int32 GetHashCode()
		{
			// Hashing on Symbol alone agrees with Equals, since equal requests always share a
			// Symbol. Requests for one symbol with different subscription types land in the same
			// bucket.
			return Symbol.GetHashCode();
		}


		/// <summary>
		/// Deserialize
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// </summary>
		public override void Deserialize(Byte[] buffer, Int32 index)
		{
			base.Deserialize(buffer, index);

			Get(SUBSCRIBE, ref Subscribe);
			Get(SUBSCRIPTIONTYPE, ref SubscriptionType);
			Get(FLAGS, ref Flags);
			Get(CHANGEMASK, ref ChangeMask);
			Get(PRICEFROM, ref PriceFrom);
			Get(PRICETO, ref PriceTo);
			Get(VOLUMEFROM, ref VolumeFrom);
			Get(SPREADTO, ref SpreadTo);
			Get(NETCHANGEFROM, ref NetChangeFrom);
			Get(NETCHANGETO, ref NetChangeTo);
		}

		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="buff"></param>
		/// <param name="index"></param>
		public override void Deserialize(Byte[] buff, Int32 index, Boolean vTable)
		{
			base.Deserialize(buff, index, vTable);

			Int32 i = index + base.OldSize(vTable);

			// The layout is ten 4-byte slots: Subscribe and the enum as ints at +0 and +4, Flags
			// at +8, ChangeMask at +12, PriceFrom at +16, PriceTo at +20, VolumeFrom as a uint at
			// +24, SpreadTo at +28, and the net-change bounds at +32 and +36. This matches
			// ToByteArray and the 40 added in OldSize.
			Subscribe = BitConverter.ToInt32(buff, i) > 0;
			SubscriptionType = (SubscribeType) BitConverter.ToInt32(buff, i + 4);
			Flags = BitConverter.ToInt32(buff, i + 8);
			ChangeMask = BitConverter.ToInt32(buff, i + 12);
			PriceFrom = BitConverter.ToSingle(buff, i + 16);
			PriceTo = BitConverter.ToSingle(buff, i + 20);
			VolumeFrom = BitConverter.ToUInt32(buff, i + 24);
			SpreadTo = BitConverter.ToSingle(buff, i + 28);
			NetChangeFrom = BitConverter.ToSingle(buff, i + 32);
			NetChangeTo = BitConverter.ToSingle(buff, i + 36);
		}

		/// <summary>
		/// Serialize to C# format
		/// </summary>
		/// <returns></returns>
		public override byte[] Serialize()
		{
			base.Serialize();

			Set(SUBSCRIBE, Subscribe);
			Set(SUBSCRIPTIONTYPE, SubscriptionType);
			Set(FLAGS, Flags);
			Set(CHANGEMASK, ChangeMask);
			Set(PRICEFROM, PriceFrom);
			Set(PRICETO, PriceTo);
			Set(VOLUMEFROM, VolumeFrom);
			Set(SPREADTO, SpreadTo);
			Set(NETCHANGEFROM, NetChangeFrom);
			Set(NETCHANGETO, NetChangeTo);

			return Data;
		}

		/// <summary>
		/// Stream serialization
		/// </summary>
		/// <returns></returns>
		public override byte[] ToByteArray(Boolean vTable)
		{
			byte[] buff = base.ToByteArray(vTable);
			Int32 i = base.OldSize(vTable);

			OldSetInt(buff, Subscribe ? 1 : 0, i);
			OldSetInt(buff, (Int32) SubscriptionType.Value, i + 4);
			OldSetInt(buff, Flags, i + 8);
			OldSetInt(buff, ChangeMask, i + 12);
			// Narrowing to float loses precision. A PriceFrom of 10.1 is written as the nearest
			// float and reads back as about 10.100000381.
			OldSetFloat(buff, (float) PriceFrom.Value, i + 16);
			OldSetFloat(buff, (float) PriceTo.Value, i + 20);
			OldSetUInt(buff, VolumeFrom, i + 24);
			OldSetFloat(buff, (float) SpreadTo.Value, i + 28);
			OldSetFloat(buff, (float) NetChangeFrom.Value, i + 32);
			OldSetFloat(buff, (float) NetChangeTo.Value, i + 36);

			return buff;
		}

		public override CS_MESSAGE Type
		{
			get{ return CS_MESSAGE.SUBSCRIBE; }
		}

		/// <summary>
		/// Method prepares all properties for next deserialization.
		/// </summary>
		public override sealed void Clear()
		{
			// Being sealed, this reset cannot be overridden further. base.Clear runs first and
			// handles the inherited fields.
			base.Clear();

			Subscribe.Clear();
			SubscriptionType.Clear();
			Flags.Clear();
			ChangeMask.Clear();
			PriceFrom.Clear();
			PriceTo.Clear();
			VolumeFrom.Clear();
			SpreadTo.Clear();
			NetChangeFrom.Clear();
			NetChangeTo.Clear();
		}

		#region Properties

		public override string ToString()
		{
			// Produces the subscription type's enum text and the symbol, separated by a bar.
			return SubscriptionType.Value + "|" + (string) Symbol;
		}
		#endregion // Properties
		protected override Int32 OldSize(Boolean vTable)
		{
			return base.OldSize(vTable) + 40;
		}

	}
}
