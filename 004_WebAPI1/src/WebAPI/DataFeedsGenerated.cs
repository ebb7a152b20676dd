/*
 * Declares protobuf-net message contracts for account lists, brokerages, balances, currency rates,
 * order activation and routine aborts. Each class maps properties to numbered protobuf fields and
 * implements IExtensible, so unknown fields read from the wire are kept rather than dropped.
 * Required fields are plain values that are always written. Optional fields use a nullable backing
 * field with a matching Specified property and ShouldSerialize/Reset methods, so "absent" stays
 * distinct from a default value. Repeated fields are read-only lists created with the object;
 * deserialization fills them in place.
 */
namespace WebAPI
{
	/// <summary>
	/// A message whose single optional field is a comment string.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name="AbortRoutine")]
	public class AbortRoutine : global::ProtoBuf.IExtensible
	{
		private string _comment;
		[global::ProtoBuf.ProtoMember(1, IsRequired = false, Name="comment", DataFormat=global::ProtoBuf.DataFormat.Default)]
		public string comment
		{
			// Returns an empty string while the field is absent, so readers never get null.
			// _comment itself stays null, which lets commentSpecified tell "absent" apart from
			// "present but empty".
			get { return this._comment ?? string.Empty; }
			set { this._comment = value; }
		}
		[global::System.Xml.Serialization.XmlIgnore]
		[global::System.ComponentModel.Browsable(false)]
		public bool commentSpecified
		{
			get { return this._comment != null; }
			// Acts only when the requested state differs from the current one. Setting true while
			// _comment is null stores this.comment, which is "" at that point, so the field
			// becomes present and empty. Setting false nulls the field. Setting true when a value
			// already exists leaves it unchanged.
			set { if (value == (this._comment == null)) this._comment = value ? this.comment : (string)null; }
		}
		/// <summary>
		/// protobuf-net and System.ComponentModel recognise the ShouldSerialize&lt;name&gt; and
		/// Reset&lt;name&gt; naming pattern. With it, the comment field is written only when a
		/// value has been set, and resetting marks it absent again.
		/// </summary>
		private bool ShouldSerializecomment() { return commentSpecified; }
		private void Resetcomment() { commentSpecified = false; }

		/// <summary>
		/// Holds fields that arrive on the wire but are not declared in this contract.
		/// Extensible.GetExtensionObject creates the store only when createIfMissing is true;
		/// otherwise it returns the current value, which may be null.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			=> global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
	}
	
	/// <summary>
	/// An account record with four required fields (1–4) and two optional flags (5–6). The flags
	/// follow the same nullable/Specified pattern as AbortRoutine.comment.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name="Account")]
	public class Account : global::ProtoBuf.IExtensible
	{
		private int _account_id;
		/// <summary>
		/// ZigZag maps signed values to unsigned before varint encoding, so small negative numbers
		/// stay short. For example, -1 becomes 1 and 1 becomes 2, each taking one byte instead of
		/// ten for a plain negative varint.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name="account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int account_id
		{
			get { return this._account_id; }
			set { this._account_id = value; }
		}
		private string _brokerage_account_id;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name="brokerage_account_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string brokerage_account_id
		{
			get { return this._brokerage_account_id; }
			set { this._brokerage_account_id = value; }
		}
		private string _name;
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name="name", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string name
		{
			get { return this._name; }
			set { this._name = value; }
		}
		private long _last_statement_date;
		[global::ProtoBuf.ProtoMember(4, IsRequired = true, Name="last_statement_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public long last_statement_date
		{
			get { return this._last_statement_date; }
			set { this._last_statement_date = value; }
		}
		/// <summary>
		/// The nullable backing field records whether the flag was received. The getter reports
		/// false when it is absent, so callers that need to know whether it was sent must check
		/// is_view_onlySpecified.
		/// </summary>
		private bool? _is_view_only;
		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name="is_view_only", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public bool is_view_only
		{
			get { return this._is_view_only ?? false; }
			set { this._is_view_only = value; }
		}
		[global::System.Xml.Serialization.XmlIgnore]
		[global::System.ComponentModel.Browsable(false)]
		public bool is_view_onlySpecified
		{
			get => this._is_view_only != null;
			// Works like commentSpecified. Setting it true while the flag is absent stores false
			// explicitly, which makes the field present with value false. Setting it false clears
			// the flag back to null.
			set { if (value == (this._is_view_only == null)) this._is_view_only = value ? this.is_view_only : (bool?)null; }
		}
		private bool ShouldSerializeis_view_only() => is_view_onlySpecified;
		private void Resetis_view_only() => is_view_onlySpecified = false;

		private bool? _is_unauthorized;
		[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name="is_unauthorized", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public bool is_unauthorized
		{
			get { return this._is_unauthorized ?? false; }
			set { this._is_unauthorized = value; }
		}
		[global::System.Xml.Serialization.XmlIgnore]
		[global::System.ComponentModel.Browsable(false)]
		public bool is_unauthorizedSpecified
		{
			get => this._is_unauthorized != null;
			set { if (value == (this._is_unauthorized == null)) this._is_unauthorized = value ? this.is_unauthorized : (bool?)null; }
		}
		private bool ShouldSerializeis_unauthorized() => is_unauthorizedSpecified;
		private void Resetis_unauthorized() => is_unauthorizedSpecified = false;

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			=> global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
	}
	
	/// <summary>
	/// A report listing zero or more Brokerage entries under protobuf field 1.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name="AccountsReport")]
	public class AccountsReport : global::ProtoBuf.IExtensible
	{
		private readonly global::System.Collections.Generic.List<Brokerage> _brokerage = new global::System.Collections.Generic.List<Brokerage>();
		[global::ProtoBuf.ProtoMember(1, Name="brokerage", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<Brokerage> brokerage
		{
// There is no setter. The list is created once with the object, so callers and the deserializer
// add items to it rather than replace it. An empty list writes nothing to the wire.
get { return this._brokerage; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			=> global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
	}
	
	/// <summary>
	/// A message with no declared fields. It serializes to an empty payload, apart from any
	/// extension data kept in extensionObject.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name="AccountsRequest")]
	public class AccountsRequest : global::ProtoBuf.IExtensible
	{
private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			=> global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
	}
	
	/// <summary>
	/// An order-activation message whose five fields are all marked required. Every instance
	/// therefore carries an order id, an account id, two client order ids and a time value.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name="ActivateOrder")]
	public class ActivateOrder : global::ProtoBuf.IExtensible
	{
		private string _order_id;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name="order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string order_id
		{
			get { return this._order_id; }
			set { this._order_id = value; }
		}
		private int _account_id;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name="account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int account_id
		{
			get { return this._account_id; }
			set { this._account_id = value; }
		}
		private string _orig_cl_order_id;
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name="orig_cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string orig_cl_order_id
		{
			get { return this._orig_cl_order_id; }
			set { this._orig_cl_order_id = value; }
		}
		private string _cl_order_id;
		[global::ProtoBuf.ProtoMember(4, IsRequired = true, Name="cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string cl_order_id
		{
			get { return this._cl_order_id; }
			set { this._cl_order_id = value; }
		}
		private long _when_utc_time;
		[global::ProtoBuf.ProtoMember(5, IsRequired = true, Name="when_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public long when_utc_time
		{
			get { return this._when_utc_time; }
			set { this._when_utc_time = value; }
		}
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			=> global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
	}
	
	/// <summary>
	/// An account balance snapshot. Three required identifying fields come first, followed by the
	/// currency string and eight required double amounts.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name="Balance")]
	public class Balance : global::ProtoBuf.IExtensible
	{
		private int _id;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name="id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int id
		{
			get { return this._id; }
			set { this._id = value; }
		}
		private int _account_id;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name="account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int account_id
		{
			get { return this._account_id; }
			set { this._account_id = value; }
		}
		private long _statement_date;
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name="statement_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public long statement_date
		{
			get { return this._statement_date; }
			set { this._statement_date = value; }
		}
		private string _currency;
		[global::ProtoBuf.ProtoMember(4, IsRequired = true, Name="currency", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string currency
		{
			get { return this._currency; }
			set { this._currency = value; }
		}
		private double _balance;
		/// <summary>
		/// Protobuf encodes doubles as 8-byte fixed-width values. Each amount field therefore costs
		/// its tag plus 8 bytes, whatever its value.
		/// </summary>
		[global::ProtoBuf.ProtoMember(5, IsRequired = true, Name="balance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double balance
		{
			get { return this._balance; }
			set { this._balance = value; }
		}
		private double _total_value;
		[global::ProtoBuf.ProtoMember(6, IsRequired = true, Name="total_value", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double total_value
		{
			get { return this._total_value; }
			set { this._total_value = value; }
		}
		private double _ote;
		[global::ProtoBuf.ProtoMember(7, IsRequired = true, Name="ote", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double ote
		{
			get { return this._ote; }
			set { this._ote = value; }
		}
		private double _upl;
		[global::ProtoBuf.ProtoMember(8, IsRequired = true, Name="upl", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double upl
		{
			get { return this._upl; }
			set { this._upl = value; }
		}
		private double _mvo;
		[global::ProtoBuf.ProtoMember(9, IsRequired = true, Name="mvo", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double mvo
		{
			get { return this._mvo; }
			set { this._mvo = value; }
		}
		private double _cash_excess;
		[global::ProtoBuf.ProtoMember(10, IsRequired = true, Name="cash_excess", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double cash_excess
		{
			get { return this._cash_excess; }
			set { this._cash_excess = value; }
		}
		private double _collateral;
		[global::ProtoBuf.ProtoMember(11, IsRequired = true, Name="collateral", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double collateral
		{
			get { return this._collateral; }
			set { this._collateral = value; }
		}
		private double _initial_margin;
		[global::ProtoBuf.ProtoMember(12, IsRequired = true, Name="initial_margin", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double initial_margin
		{
			get { return this._initial_margin; }
			set { this._initial_margin = value; }
		}
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			=> global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
	}
	
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name="Brokerage")]
	public class Brokerage : global::ProtoBuf.IExtensible
	{
		/// <summary>
		/// An unsigned id that is never negative, so it is written as a plain varint; ZigZag would
		/// gain nothing here.
		/// </summary>
		private uint _id;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name="id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint id
		{
			get { return this._id; }
			set { this._id = value; }
		}
		private string _name;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name="name", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string name
		{
			get { return this._name; }
			set { this._name = value; }
		}
		/// <summary>
		/// Read-only repeated field, like AccountsReport.brokerage. Nested SalesSeries items are
		/// appended during deserialization, and the list is empty when none are sent.
		/// </summary>
		private readonly global::System.Collections.Generic.List<SalesSeries> _sales_series = new global::System.Collections.Generic.List<SalesSeries>();
		[global::ProtoBuf.ProtoMember(3, Name="sales_series", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<SalesSeries> sales_series
		{
get { return this._sales_series; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			=> global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
	}
	
	/// <summary>
	/// Groups the currency rates of one brokerage id under a master currency string and a statement
	/// date value.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name="BrokerageCurrencyRates")]
	public class BrokerageCurrencyRates : global::ProtoBuf.IExtensible
	{
		private uint _brokerage_id;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name="brokerage_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint brokerage_id
		{
			get { return this._brokerage_id; }
			set { this._brokerage_id = value; }
		}
		private string _master_currency;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name="master_currency", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string master_currency
		{
			get { return this._master_currency; }
			set { this._master_currency = value; }
		}
		private long _statement_date;
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name="statement_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public long statement_date
		{
			get { return this._statement_date; }
			set { this._statement_date = value; }
		}
		/// <summary>
		/// Holds the CurrencyRate entries received under field 4. The list starts empty and is
		/// filled in place.
		/// </summary>
		private readonly global::System.Collections.Generic.List<CurrencyRate> _currency_rate = new global::System.Collections.Generic.List<CurrencyRate>();
		[global::ProtoBuf.ProtoMember(4, Name="currency_rate", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<CurrencyRate> currency_rate
		{
get { return this._currency_rate; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			=> global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
	}
}
