/*
 * Holds the saved state of a Level 2 window: the column settings for the bid and ask lists plus
 * order-entry values such as account, security, quantity, prices, route, order type, direction,
 * TIF and layout. Each value sits in a private field behind a plain get/set property marked
 * [DataMember], so a data contract serializer writes and reads exactly these twelve properties
 * while the unmarked fields are reached only through them. No setter checks or converts its input,
 * so whatever the window assigns is stored and saved unchanged.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using OBVENO.Common.Xaml;
using OBVENO.DataFeedsCore;
using SyveFen.TradingModule;
using OBVENO.View;

namespace SyveFen.Level2
{
	[DataContract]
	public class Level2Settings : IStyledWindowSettings
	{
		/// <summary>
		/// Neither column list is initialised, so both stay null until assigned and readers must
		/// allow for null.
		/// </summary>
		private List<ListViewColumnSettings> _bidColumns;
		private List<ListViewColumnSettings> _askColumns;
		private string _accountId;
		private string _securityId;
		/// <summary>
		/// Qty, Price and StopPrice accept any value, including zero or negatives; nothing here
		/// validates them.
		/// </summary>
		private int _qty;
		private decimal _price;
		private decimal _stopPrice;
		private string _route;
		private OrderTypes _orderType;
		private OrderDirections _orderDirection;
		private TIF _tif;
		private string _layout;

		[DataMember]
		public List<ListViewColumnSettings> BidColumns
		{
			get
			{
				return _bidColumns;
			}
			set
			{
				_bidColumns = value;
			}
		}

		[DataMember]
		public List<ListViewColumnSettings> AskColumns
		{
			get
			{
				return _askColumns;
			}
			set
			{
				_askColumns = value;
			}
		}

		[DataMember]
		public string AccountId
		{
			get
			{
				return _accountId;
			}
			set
			{
				_accountId = value;
			}
		}

		[DataMember]
		public string SecurityId
		{
			get
			{
				return _securityId;
			}
			set
			{
				_securityId = value;
			}
		}

		[DataMember]
		public int Qty
		{
			get
			{
				return _qty;
			}
			set
			{
				_qty = value;
			}
		}

		[DataMember]
		public decimal Price
		{
			get
			{
				return _price;
			}
			set
			{
				_price = value;
			}
		}

		[DataMember]
		public decimal StopPrice
		{
			get
			{
				return _stopPrice;
			}
			set
			{
				_stopPrice = value;
			}
		}

		[DataMember]
		public string Route
		{
			get
			{
				return _route;
			}
			set
			{
				_route = value;
			}
		}

		[DataMember]
		public OrderTypes OrderType
		{
			get
			{
				return _orderType;
			}
			set
			{
				_orderType = value;
			}
		}

		[DataMember]
		public OrderDirections OrderDirection
		{
			get
			{
				return _orderDirection;
			}
			set
			{
				_orderDirection = value;
			}
		}

		[DataMember]
		public TIF Tif
		{
			get
			{
				return _tif;
			}
			set
			{
				_tif = value;
			}
		}

		[DataMember]
		public string Layout
		{
			get
			{
				return _layout;
			}
			set
			{
				_layout = value;
			}
		}

	}
}
