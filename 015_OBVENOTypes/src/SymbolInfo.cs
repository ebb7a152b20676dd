/*
 * Describes a futures symbol (code, exchange, tick size and cost, expiration months) and builds
 * upcoming contract securities from it. GetNearestContracts walks the expiration months year by
 * year, starting at the current year. It skips months that have already ended and names each
 * contract from the symbol code, the month letter and the year's last digit.
 */
namespace OBVENO.Types
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	using OBVENO.DataFeedsCore;

	public class SymbolInfo
	{
		public SymbolType Type;

		/// <summary>
		/// Maps month numbers 1–12 to their letters; any other month in Expiration fails earlier,
		/// in the DateTime constructor.
		/// </summary>
		private readonly Dictionary<int, string> monthCodes = new Dictionary<int, string> { { 1, "F" }, { 2, "G" }, { 3, "H" }, { 4, "J" }, { 5, "K" }, { 6, "M" }, { 7, "N" }, { 8, "Q" }, { 9, "U" }, { 10, "V" }, { 11, "X" }, { 12, "Z" } };

		private string code;

		private string exchange;

		private string description;

		private string group;

		private decimal pointValue;

		private decimal tickSize;

		private decimal tickCost;

		private List<int> expiration;

		private string defaultSessionTemplate;

		public string Code
		{
			get
			{
				return this.code;
			}

			set
			{
				this.code = value;
			}
		}

		public string Exchange
		{
			get
			{
				return this.exchange;
			}

			set
			{
				this.exchange = value;
			}
		}

		public string Description
		{
			get
			{
				return this.description;
			}

			set
			{
				this.description = value;
			}
		}

		public string Group
		{
			get
			{
				return this.group;
			}

			set
			{
				this.group = value;
			}
		}

		public decimal PointValue
		{
			get
			{
				return this.pointValue;
			}

			set
			{
				this.pointValue = value;
			}
		}

		public decimal TickSize
		{
			get
			{
				return this.tickSize;
			}

			set
			{
				this.tickSize = value;
			}
		}

		public decimal TickCost
		{
			get
			{
				return this.tickCost;
			}

			set
			{
				this.tickCost = value;
			}
		}

		public List<int> Expiration
		{
			get
			{
				return this.expiration;
			}

			set
			{
				this.expiration = value;
			}
		}

		public string DefaultSessionTemplate
		{
			get
			{
				return this.defaultSessionTemplate;
			}

			set
			{
				this.defaultSessionTemplate = value;
			}
		}

		public List<Security> GetNearestContracts(int count)
		{
			int year = DateTime.Now.Year;
			List<Security> contracts = new List<Security>();
			if (this.Expiration == null || this.Expiration.Count == 0)
			{
				return contracts;
			}

			// A count of 0 or less returns an empty list. Otherwise later years always supply
			// months that have not passed, so the loop ends.
			while (contracts.Count < count)
			{
				foreach (int month in Expiration)
				{
					// A month counts as ended 30 days after its first day; for March that is March
					// 31, 00:00, after which the month is skipped for this year.
					DateTime monthEnd = new DateTime(year, month, 1).AddDays(30);
					if (monthEnd < DateTime.Now)
					{
						continue;
					}

					// Code "AB", month 3 and year 2025 give "ABH-5". Character index 3 is the last
					// digit only for four-digit years.
					string contractCode = string.Format("{0}{1}-{2}", Code, monthCodes[month], year.ToString(CultureInfo.InvariantCulture)[3]);
					Security security = new Security();
					security.SecurityId = string.Format("{0}@{1}", contractCode, Exchange);
					security.Code = contractCode;
					security.Instrument = contractCode;
					// Expiration is fixed to the 15th of the contract month.
					security.Expiration = new DateTime(year, month, 15);
					security.Type = SecType.Future;
					security.Exchange = Exchange;
					security.TickSize = TickSize;
					security.TickCost = TickCost;
					contracts.Add(security);
					if (contracts.Count >= count)
					{
						// This leaves only the foreach. The while condition then stops the outer
						// loop, so the year increment after it has no effect on the result.
						break;
					}
				}

				year++;
			}

			return contracts;
		}

		public override string ToString()
		{
			return string.Format("{0}@{1}", Code, Exchange);
		}
	}
}
