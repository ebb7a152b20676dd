/*
 * Defines the protobuf-net contract for one trade record: eight required fields for identity,
 * contract, dates, time, price, side and quantity, plus an optional counterparty and aggressor
 * flag. Optional values live in nullable backing fields so that an absent value differs from a
 * default, and the paired Specified properties and ShouldSerialize/Reset methods let the
 * serializer skip or clear them.
 */
namespace WebAPI
{

	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Trade")]
	public class Trade : global::ProtoBuf.IExtensible
	{
		private string _trade_id;
		private uint _contract_id;
		private long _statement_date;
		private long _trade_utc_time;
		private long _trade_date;
		private int _price;
		private uint _side;
		private uint _qty;
		/// <summary>
		/// Null marks the field absent, but the getter returns an empty string instead, so only
		/// trade_counterpartySpecified tells absent apart from empty.
		/// </summary>
		private string _trade_counterparty = null;
		private bool? _is_aggressive = null;
		private global::ProtoBuf.IExtension extensionObject;

		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"trade_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string trade_id
		{
			get { return _trade_id; }
			set { _trade_id = value; }
		}

		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"contract_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint contract_id
		{
			get { return _contract_id; }
			set { _contract_id = value; }
		}

		/// <summary>
		/// ZigZag keeps small negative values short on the wire, unlike the plain varints of the
		/// unsigned fields; changing any DataFormat breaks compatibility with existing peers.
		/// </summary>
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"statement_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public long statement_date
		{
			get { return _statement_date; }
			set { _statement_date = value; }
		}

		[global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"trade_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public long trade_utc_time
		{
			get { return _trade_utc_time; }
			set { _trade_utc_time = value; }
		}

		[global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"trade_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public long trade_date
		{
			get { return _trade_date; }
			set { _trade_date = value; }
		}

		[global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int price
		{
			get { return _price; }
			set { _price = value; }
		}

		[global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"side", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint side
		{
			get { return _side; }
			set { _side = value; }
		}

		[global::ProtoBuf.ProtoMember(8, IsRequired = true, Name=@"qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint qty
		{
			get { return _qty; }
			set { _qty = value; }
		}

		[global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"trade_counterparty", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string trade_counterparty
		{
			get { return _trade_counterparty ?? global::System.String.Empty; }
			set { _trade_counterparty = value; }
		}
		[global::System.Xml.Serialization.XmlIgnore]
		[global::System.ComponentModel.Browsable(false)]
		public bool trade_counterpartySpecified
		{
			get { return null != _trade_counterparty; }
			set
			{
				// Acts only when the requested state differs from the current one: true on an
				// absent field stores an empty string, false clears it to null, and true after a
				// value "X" leaves "X" unchanged.
				if (value == (null == _trade_counterparty))
					_trade_counterparty = value ? this.trade_counterparty : (string)null;
			}
		}
		/// <summary>
		/// The field is written only when present, and a reset returns it to absent.
		/// </summary>
		private bool ShouldSerializetrade_counterparty() { return trade_counterpartySpecified; }
		private void Resettrade_counterparty() { trade_counterpartySpecified = false; }

		[global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"is_aggressive", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public bool is_aggressive
		{
			// An absent flag reads as false, the same as an explicit false; setting
			// is_aggressiveSpecified true on an absent flag stores false.
			get { return _is_aggressive ?? default(bool); }
			set { _is_aggressive = value; }
		}
		[global::System.Xml.Serialization.XmlIgnore]
		[global::System.ComponentModel.Browsable(false)]
		public bool is_aggressiveSpecified
		{
			get { return null != _is_aggressive; }
			set
			{
				if (value == (null == _is_aggressive))
					_is_aggressive = value ? this.is_aggressive : (bool?)null;
			}
		}
		private bool ShouldSerializeis_aggressive() { return is_aggressiveSpecified; }
		private void Resetis_aggressive() { is_aggressiveSpecified = false; }

		/// <summary>
		/// Lets the serializer keep fields not declared in this contract, creating the storage on
		/// demand when createIfMissing is true.
		/// </summary>
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			=> global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
	}
}
