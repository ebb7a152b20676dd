using System;
using System.ComponentModel;

using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Портфель.
	/// </summary>
	[TableName("Portfolio")]
	public class Portfolio : INotifyPropertyChanged, IEntity
	{
		/// <summary>
		/// Баланс счета.
		/// </summary>
		private decimal _balance;

		/// <summary>
		/// Нереализованная прибыль/убыток.
		/// </summary>
		private decimal _openPnL;

		/// <summary>
		/// Реализованная прибыль/убыток.
		/// </summary>
		private decimal _closedPnL;

		/// <summary>
		/// Сумма комиссий.
		/// </summary>
		private decimal _commission;

		[PrimaryKey]
		public String AccountID { get; set; }

		public String DepoName { get; set; }

		/// <summary>
		/// Валюта портфеля.
		/// </summary>
		public Currencies Currency { get; set; }

		/// <summary>
		/// Идентификатор группы коммиссий
		/// </summary>
		public Int32? CommissionGroupId { get; set; }

		public decimal Balance
		{
			get { return this._balance; }
			set
			{
				this._balance = value;
				this.OnPropertyChanged("Balance");
			}
		}

		public decimal OpenPnL
		{
			get { return this._openPnL; }
			set
			{
				this._openPnL = value;
				this.OnPropertyChanged("OpenPnL");
			}
		}

		public decimal ClosedPnL
		{
			get { return this._closedPnL; }
			set
			{
				this._closedPnL = value;
				this.OnPropertyChanged("ClosedPnL");
			}
		}

		/// <summary>
		/// Объект, которому принадлежит этот портфель.
		/// </summary>
		[MapIgnore]// Hack for BLToolkit.
		public Object Parent { get; set; }

		/// <summary>
		/// Является ли этот счет счетом консультанта.
		/// </summary>
		[MapIgnore]
		public Boolean IsAdviserPortfolio { get; set; }

		/// <summary>
		/// Идентификатор компании-посредника FCM
		/// </summary>
		[MapIgnore]// Hack for BLToolkit.
		public String FcmId { get; set; }

		/// <summary>
		/// Идентификатор компании-посредника IB
		/// </summary>
		[MapIgnore]// Hack for BLToolkit.
		public String IbId { get; set; }

		/// <summary>
		/// Broker's own account object or id, kept for the connector.
		/// </summary>
		[MapIgnore]
		public Object Data { get; set; }

		[MapIgnore]
		public decimal Leverage { get; set; }

		[MapIgnore]
		public decimal BlockedMargin { get; set; }

		[MapIgnore]
		public decimal BalancePower { get; set; }

		/// <summary>
		/// The account's numeric id on the SBE terminal server (0 while unknown).
		/// </summary>
		[MapIgnore]
		public int ObvenoId { get; set; }

		/// <summary>A portfolio the user removed: kept in the cache, left out of the program's lists.</summary>
		public bool IsLocked { get; set; }

		[MapIgnore]
		public EntityType EntityType => EntityType.Portfolio;

		/// <summary>
		/// Accounts grouped under this portfolio; an order on it is split among them by Ratio.
		/// </summary>
		[MapIgnore]
		public System.Collections.Generic.List<PortfolioGroup> Accounts { get; set; } = new System.Collections.Generic.List<PortfolioGroup>();

		/// <summary>
		/// Excluded from mapping, so the commission total is held only in memory and is not loaded
		/// from or saved to the Portfolio table.
		/// </summary>
		[MapIgnore]
		public decimal Commission
		{
			get { return this._commission; }
			set
			{
				this._commission = value;
				this.OnPropertyChanged("Commission");
			}
		}


		/// <summary>
		/// Joins CommissionGroupId to CommissionGroup.Id; this property raises no PropertyChanged
		/// event.
		/// </summary>
		[Association(OtherKey = "Id", ThisKey = "CommissionGroupId")]
		public CommissionGroup CommissionGroup { get; set; }
		#region ICloneable

		/// <summary>
		/// Создать копию объекта.
		/// </summary>
		/// <returns>Скопированный объект.</returns>
		public Portfolio Clone()
		{
			// Shallow copy: CommissionGroup and Parent are shared, and the copy keeps the same
			// event subscribers.
			return (Portfolio)this.MemberwiseClone();
		}


		#endregion

		public override String ToString()
		{
			return String.Format ("Code:{0}, Balance:{1}, Closed PnL:{2}, Open PnL:{3}, Commission: {4}", AccountID, Balance, ClosedPnL, OpenPnL, Commission);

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
