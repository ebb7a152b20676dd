using System;
using System.ComponentModel;

using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Позиция по инструменту.
	/// </summary>
	[TableName("Position")]
	public class Position : INotifyPropertyChanged, IEntity
	{
		/// <summary>
		/// Цена, по которой осуществлялся вход на рынок.
		/// </summary>
		private decimal _averagePrice;

		/// <summary>
		/// Нереализованная прибыль/убыток.
		/// </summary>
		private decimal _unrealizedPnL;

		/// <summary>
		/// Реализованная прибыль/убыток.
		/// </summary>
		private decimal _realizedPnL;

		/// <summary>
		/// Объем позиции.
		/// </summary>
		private Int32 _volume;

		/// <summary>
		/// Признак того, что объем позиции не равен 0.
		/// </summary>
		private Boolean _isInPosition;

		/// <summary>
		/// Сумма комиссий.
		/// </summary>
		private decimal _commission;

		/// <summary>
		/// Идентификатор счета.
		/// </summary>
		[PrimaryKey(1)]
		public String AccountID { get; set; }

		/// <summary>
		/// Идентификатор инструмента.
		/// </summary>
		[PrimaryKey(2)]
		public String SecurityId { get; set; }

		/// <summary>
		/// Счет.
		/// </summary>
		[Association(ThisKey = "AccountID", OtherKey = "AccountID")]
		public Portfolio Portfolio { get; set; }

		/// <summary>
		/// Инструмент.
		/// </summary>
		[Association(ThisKey = "SecurityId", OtherKey = "SecurityId")]
		public Security Security { get; set; }

		public decimal AveragePrice
		{
			get { return this._averagePrice; }
			set
			{
				this._averagePrice = value;
				this.OnPropertyChanged("AveragePrice");
			}
		}

		public decimal UnrealizedPnL
		{
			get { return this._unrealizedPnL; }
			set
			{
				this._unrealizedPnL = value;
				this.OnPropertyChanged("UnrealizedPnL");
			}
		}

		public decimal RealizedPnL
		{
			get { return this._realizedPnL; }
			set
			{
				this._realizedPnL = value;
				this.OnPropertyChanged("RealizedPnL");
			}
		}

		public Int32 Volume
		{
			get { return this._volume; }
			set
			{
				this._volume = value;
				// IsInPosition is derived here: any nonzero volume, long or short, counts as in
				// position, for example -5 gives true and 0 gives false. Its event fires before
				// "Volume".
				this.IsInPosition = value != 0;
				this.OnPropertyChanged("Volume");
			}
		}

		/// <summary>
		/// Идентификатор торгуемуой бумаги.
		/// </summary>
		public String TradeId { get; set; }

		/// <summary>
		/// Признак того, что объем позиции не равен 0.
		/// </summary>
		[MapIgnore]// Hack for BLToolkit.
		public Boolean IsInPosition
		{
			// The setter is public, so assigning it directly can break its agreement with Volume
			// until Volume is set again.
			get { return this._isInPosition; }
			set
			{
				this._isInPosition = value;
				this.OnPropertyChanged("IsInPosition");
			}
		}

		/// <summary>
		/// Объект, которому принадлежит эта позиция.
		/// </summary>
		[MapIgnore]// Hack for BLToolkit.
		public Object Parent { get; set; }

		/// <summary>
		/// Объем позиции на начало торговой сессии.
		/// </summary>
		[MapIgnore]
		public Int32 OpenVolume { get; set; }

		[MapIgnore]
		public EntityType EntityType => EntityType.Position;

		/// <summary>
		/// Not mapped, so position commissions live only in memory and are not stored in the
		/// Position table.
		/// </summary>
		[MapIgnore]// Hack for BLToolkit.
		public decimal Commission
		{
			get { return this._commission; }
			set
			{
				this._commission = value;
				this.OnPropertyChanged("Commission");
			}
		}

		#region ICloneable

		/// <summary>
		/// Создать копию объекта.
		/// </summary>
		/// <returns>Скопированный объект.</returns>
		public Position Clone()
		{
			// Shallow copy: Portfolio, Security and Parent are shared, and the copy keeps the same
			// event subscribers.
			return (Position)this.MemberwiseClone();
		}

		#endregion

		public override String ToString()
		{
			// Prefers the associated objects when loaded and falls back to the raw key columns, so
			// output is still meaningful when the associations are null.
			return
				String.Format (
					"Account:{0}, Secutiry:{1}, Volume:{2}, Realized PnL:{3}, Unrealized PnL:{4}, Average Price:{5}",
					this.Portfolio != null ? this.Portfolio.AccountID : this.AccountID, 
					this.Security != null ? this.Security.Code : this.SecurityId,
					this.Volume,
					this.RealizedPnL,
					this.UnrealizedPnL,
					this.AveragePrice);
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
