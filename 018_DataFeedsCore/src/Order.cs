using System;
using System.ComponentModel;

using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Заявка.
	/// </summary>
	[TableName("Orders")]
	public class Order : INotifyPropertyChanged, IEntity
	{
		/// <summary>
		/// Направление.
		/// </summary>
		private OrderDirections _direction;

		/// <summary>
		/// Дата окончания действия.
		/// </summary>
		private System.Nullable<DateTime> _expiryDate;

		/// <summary>
		/// Номер отправленной заявки в торговой системе.
		/// </summary>
		private long _extId = 0;

		/// <summary>
		/// Цена заявки.
		/// </summary>
		private decimal _price;

		/// <summary>
		/// Цена тригерра.
		/// </summary>
		private decimal _triggerPrice;

		/// <summary>
		/// Текущее состояние.
		/// </summary>
		private OrderStates _state;

		/// <summary>
		/// Время выставления заявки.
		/// </summary>
		private DateTime _time;

		/// <summary>
		/// Тип заявки.
		/// </summary>
		private OrderTypes _type;

		/// <summary>
		/// Кол-во контрактов в заявке, ожидающих исполнения.
		/// </summary>
		private Int32 _unfilled;

		/// <summary>
		/// Кол-во контрактов в заявке.
		/// </summary>
		private Int32 _quantityToFill;

		/// <summary>
		/// Признак того, что заявка находится в заданной позиции.
		/// </summary>
		private Boolean _isInPosition;

		/// <summary>
		/// Группа OCO.
		/// </summary>
		private String _ocoGroup;

		/// <summary>
		/// Была ли когда-либо в заданной позиции.
		/// </summary>
		private Boolean _wasActive;

		/// <summary>
		/// Starts as an empty string rather than null, so ToString and bindings get text even when
		/// no comment was set.
		/// </summary>
		private string _comment = string.Empty;
		public string Comment
		{
			get { return this._comment; }
			set
			{
				this._comment = value;
				this.OnPropertyChanged("Comment");
			}
		}

		public OrderDirections Direction
		{
			get { return this._direction; }
			set
			{
				this._direction = value;
				this.OnPropertyChanged("Direction");
			}
		}

		public DateTime? ExpiryDate
		{
			get { return this._expiryDate; }
			set
			{
				this._expiryDate = value;
				this.OnPropertyChanged("ExpiryDate");
			}
		}

		/// <summary>
		/// Оригинальный номер, присваеваемый заявке клиентом.
		/// В торговой системе выступает в качестве дополнительного номера.
		/// </summary>
		private String _id = String.Empty;
		public String Id
		{
			get { return this._id; }
			set
			{
				this._id = value;
				// The event is raised as "ID", not "Id", so listeners filtering by the property
				// name must use "ID".
				this.OnPropertyChanged("ID");
			}
		}

		/// <summary>
		/// Номер отправленной заявки в торговой системе.
		/// </summary>
		[PrimaryKey]
		public Int64 ExtId
		{
			get { return this._extId; }
			set
			{
				this._extId = value;
				this.OnPropertyChanged("ExtId");
			}
		}

		public decimal Price
		{
			get { return this._price; }
			set
			{
				this._price = value;
				this.OnPropertyChanged("Price");
			}
		}

		public decimal TriggerPrice
		{
			get { return this._triggerPrice; }
			set
			{
				this._triggerPrice = value;
				this.OnPropertyChanged("TriggerPrice");
			}
		}

		/// <summary>
		/// Идентификатор счета.
		/// </summary>
		private String _accountId;
		public String AccountID
		{
			get { return this._accountId; }
			// Unlike most setters, this one raises no PropertyChanged event, so bound listeners do
			// not see account changes.
			set { this._accountId = value; }
		}

		/// <summary>
		/// Идентификатор инструмента.
		/// </summary>
		private String _securityId;
		public String SecurityId
		{
			get { return this._securityId; }
			// No PropertyChanged event is raised here, so setting SecurityId alone does not notify
			// listeners.
			set { this._securityId = value; }
		}

		/// <summary>
		/// Инструмент.
		/// </summary>
		private Security _security;
		/// <summary>
		/// Joins on SecurityId, so Security and SecurityId are expected to agree; setting one does
		/// not update the other.
		/// </summary>
		[Association(ThisKey = "SecurityId", OtherKey = "SecurityId")]
		public Security Security
		{
			get { return this._security; }
			set
			{
				this._security = value;
				this.OnPropertyChanged("Security");
			}
		}

		/// <summary>
		/// Счет.
		/// </summary>
		private Portfolio _portfolio;
		/// <summary>
		/// Joins on AccountID; assigning Portfolio does not change AccountID.
		/// </summary>
		[Association(ThisKey = "AccountID", OtherKey = "AccountID")]
		public Portfolio Portfolio
		{
			get { return this._portfolio; }
			set
			{
				this._portfolio = value;
				this.OnPropertyChanged("Portfolio");
			}
		}
		public OrderStates State
		{
			get { return this._state; }
			set
			{
				// The field is set before IsInPosition and WasActive are updated, so handlers of
				// those events already see the new state; "State" itself is raised last.
				this._state = value;

				//Если заявка опубликована в торговой системе, то заявка считает себя активной.
				if (this._state == OrderStates.Active)
				{
					this.IsInPosition = true;
					this.WasActive = true;
				}

				//Если заявка не опубликована, то заявка не является активной.
				if (this._state != OrderStates.Active)
				{
					this.IsInPosition = false;
				}

				this.OnPropertyChanged("State");
			}
		}

		public DateTime Time
		{
			get { return this._time; }
			set
			{
				this._time = value;
				this.OnPropertyChanged("Time");
			}
		}

		public OrderTypes Type
		{
			get { return this._type; }
			set
			{
				this._type = value;
				this.OnPropertyChanged("Type");
			}
		}

		public Int32 Unfilled
		{
			get { return this._unfilled; }
			set
			{
				this._unfilled = value;
				this.OnPropertyChanged("Unfilled");
			}
		}

		/// <summary>
		/// Объект, которому принадлежит это заявка.
		/// </summary>
		[MapIgnore]// Hack for BLToolkit.
		public Object Parent { get; set; }

		/// <summary>
		/// Маршрут (торговая площадка), через который выставляется заявление.
		/// </summary>
		public String Route { get; set; }

		/// <summary>
		/// Номер, присвоенный заявке внешним клиентом (например, ClOrdID клиента FIX-сервера).
		/// </summary>
		public Int64 UserExtId { get; set; }

		/// <summary>
		/// Цена последнего исполнения.
		/// </summary>
		public decimal TradePrice { get; set; }

		[MapIgnore]
		public EntityType EntityType => EntityType.Order;

		public Int32 QuantityToFill
		{
			get { return this._quantityToFill; }
			set
			{
				this._quantityToFill = value;
				this.OnPropertyChanged("QuantityToFill");
			}
		}

		/// <summary>
		/// Признак того, что заявка находится в заданной позиции.
		/// </summary>
		[MapIgnore]// Hack for BLToolkit.
		public Boolean IsInPosition
		{
			get { return this._isInPosition; }
			set
			{
				this._isInPosition = value;
				this.OnPropertyChanged("IsInPosition");
			}
		}

		/// <summary>
		/// Группа OCO.
		/// </summary>
		public String OCOGroup
		{
			get { return this._ocoGroup; }
			set
			{
				this._ocoGroup = value;
				this.OnPropertyChanged("OCOGroup");
			}
		}

		/// <summary>
		/// Была ли когда-либо в заданной позиции.
		/// </summary>
		[MapIgnore]// Hack for BLToolkit.
		public Boolean WasActive
		{
			get { return this._wasActive; }
			// No PropertyChanged event is raised for WasActive, so changes made through State are
			// not announced for it.
			set { this._wasActive = value; }
		}

		/// <summary>
		/// Отменена ли заявка.
		/// </summary>
		[MapIgnore]// Hack for BLToolkit.
		public Boolean Canceled
		{
			get
			{
				// Derived on each read from Status(); it is not stored and raises no event of its
				// own.
				return this.Status() == OrderStatus.Canceled;
			}
		}

		#region ICloneable

		/// <summary>
		/// Создать копию объекта.
		/// </summary>
		/// <returns>Скопированный объект.</returns>
		public Order Clone()
		{
			// Shallow copy: Security, Portfolio and Parent are shared with the original, and the
			// copy keeps the PropertyChanged subscribers.
			return (Order)this.MemberwiseClone();
		}

		#endregion

		public override String ToString()
		{
			// Security is formatted through its own ToString and appears empty when null.
			return String.Format("ID:{0}, EXTID:{1}, DIRECTION:{2}, TYPE:{3}, SECURITY:{4}, PRICE:{5}, TRIGGERPRICE:{6}, QUANTITY TO FILL:{7}, UNFILLED:{8}, STATE:{9}",
			   Id, ExtId, Direction, Type, Security, Price, TriggerPrice, QuantityToFill, Unfilled, State);
		}

		#region INotifyPropertyChanged
		/// <summary>
		/// Событие, означающее, что экземпляр был изменен.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Оповестить об изменении экземпляра.
		/// </summary>
		/// <param name="name">Название свойства, которое было изменено.</param>
		protected void OnPropertyChanged(String name)
		{
			// Copying the delegate first prevents a race where the last handler unsubscribes
			// between the null check and the call.
			var changed = this.PropertyChanged;

			if (changed != null)
				changed(this, new PropertyChangedEventArgs(name));
		}
		#endregion
	}
}
