namespace OBVENO.DataFeedsCore
{
	using System;
	using System.ComponentModel;

	using BLToolkit.Aspects;
	using BLToolkit.DataAccess;
	using BLToolkit.ComponentModel;
	using BLToolkit.Mapping;
	using BLToolkit.Validation;

	/// <summary>
	/// Дополнение к <see cref="Trade"/>. Содержит информацию о сделки, совершенной по авторизованному пользователю.
	/// </summary>
	[TableName("MyTrade")]
	public class MyTrade : INotifyPropertyChanged, IEntity
	{
		/// <summary>
		/// Backing field for SecurityId; unlike Security, setting it raises no change event.
		/// </summary>
		private string _securityId;

		/// <summary>
		/// The number of the account and orders on the exchange <see cref="Order.PortfolioName"/>.
		/// </summary>
		public string AccountID { get; set; }

		/// <summary>
		/// Код инструмента.
		/// </summary>
		public string SecurityId
		{
			get { return _securityId; }
			set { _securityId = value; }
		}

		/// <summary>
		/// Идентификатор сделки. Имеет уникальное значение для каждой сделки.
		/// </summary>
		[PrimaryKey(1)]
		public string Id { get; set; }

		/// <summary>
		/// Уникальный числовой id заявки, по которой была совершена сделка. Необходим для сопоставления с <see cref="Order"/>.
		/// </summary>
		[PrimaryKey(2)]
		public string OrderId { get; set; }

		/// <summary>
		/// Сторона заявки, по которой совершена сделка. Для сопоставления с <see cref="Order.Direction"/>.
		/// </summary>
		public OrderDirections OrderDirection { get; set; }
	
		/// <summary>
		/// Цена, по которой была совершена сделка.
		/// </summary>
		public decimal Price { get; set; }

		/// <summary>
		/// Время совершения сделки на бирже.
		/// </summary>
		public DateTime Time { get; set; }

		/// <summary>
		/// Объем контрактов, на которые декларирована сделка. В свойстве указывается относительная величина, т.е. всегда больше нуля, а направление сделки указано в свойстве <see cref="OrderDirection"/>.
		/// </summary>
		public int Volume { get; set; }

		/// <summary>
		/// Имя торговой площадки (ECN).
		/// </summary>
		public string ExchangeID { get; set; }

		/// <summary>
		/// Для доступа к заявке (<see cref="Order"/>), по которой была совершена сделка.
		/// </summary>
		[Association(ThisKey = "OrderId", OtherKey = "Id")]
		public Order Order { get; set; }

		private Security _security;
		/// <summary>
		/// Ссылка на инструмент, по которому совершена сделка.
		/// </summary>
		[Association(ThisKey = "SecurityId", OtherKey = "SecurityId")]
		public Security Security
		{
			get => _security;
			set
			{
				_security = value;
				// Security is the only property that notifies listeners; a binding on any other
				// property won't see updates.
				OnPropertyChanged(nameof(Security));
			}
		}

		/// <summary>
		/// На первый взгляд, дублирует <see cref="AccountID"/>.
		/// </summary>
		[Association(ThisKey = "AccountID", OtherKey = "AccountID")]
		public Portfolio Portfolio { get; set; }

		/// <summary>
		/// Родитель, которому будет принадлежать данное событие.
		/// </summary>
		[MapIgnore]
		public object Parent { get; set; }

		/// <summary>
		/// Комиссия по сделке.
		/// </summary>
		public decimal Commission { get; set; }

		/// <summary>
		/// Комментарий к сделке.
		/// </summary>
		public string Comment { get; set; }

		/// <summary>Volume of this trade not yet closed by opposite trades (statistics).</summary>
		public int OpenVolume { get; set; }

		/// <summary>Route of the order the trade was made by.</summary>
		public string Route { get; set; }

		[MapIgnore]
		public EntityType EntityType => EntityType.MyTrade;

		public override string ToString()
		{
			// Falls back to the raw SecurityId when no Security is attached, and to an empty id
			// and 0 when there is no Order.
			return string.Format("order={0}, order ext ID={1}, trade ID={2}, direction={3}, Security={4}, price={5}, vol={6}", Order == null ? string.Empty : Order.Id, Order == null ? 0 : Order.ExtId, Id, OrderDirection, Security == null ? SecurityId : Security.ToString(), Price, Volume);
		}

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Событие, вызываемое при изменении свойства. Аргументы события содержат имя изменившегося свойства.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			// Copied to a local first, so a handler removed on another thread between the check
			// and the call can't leave a null.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));
		}

		#endregion
	}
}
