/*
 * Decodes one market-depth table from a ByteReader into a single message for the handler's scheme.
 * The message holds the symbol and a price-sorted dictionary of quotes. Each row is read as typed
 * records: string records map a column index to the scheme field whose name matches, and double
 * records are routed to ask, bid or price through that mapping. The fields array is allocated once
 * per message and kept across rows, so column names read earlier govern the numeric values that
 * follow. Connection-reserved records are skipped. Boolean, integer and error records, or any
 * unknown type, abort the whole message with an exception.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;

using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.QuikConnector.Schemas;

#endregion

internal sealed class DepthMessageHandler : SchemeHandlerBase
{
	public DepthMessageHandler(Scheme scheme) : base(scheme)
	{
	}

	#region Overrides

	protected override void HandleMessage(string symbol, ByteReader reader, short rowCount, short columnCount)
	{
		LoggerHelper.LogDebug(this, ResourceStrings.km(427170308), symbol, rowCount, columnCount);

		int row, column, position;

		decimal ask, bid, price;
		Field field;
		SortedDictionary<decimal, Tuple<bool, decimal>> quotes = new();
		RecordType recordType;
		short recordSize;
		// Indexed by column and shared across rows; a column with no matching scheme field stays
		// null, and its doubles are read but ignored.
		Field[] fields = new Field[columnCount];

		for (row = 0; row < rowCount; row++)
		{
			column = 0;

			do
			{
				recordType = reader.ReadType();
				recordSize = reader.ReadInt16();

				// Inside a do-while, continue jumps to the loop condition, so a reserved record is
				// skipped without advancing the column.
				if (recordType == RecordType.CONNECTION_RESERVED)
				{
					reader.Skip(recordSize);
					continue;
				}

				// Ask, bid and price are reset per record, so a quote is added only when its price
				// and ask or bid arrive within the same record.
				position = 0;
				ask = 0;
				bid = 0;
				price = 0;

				do
				{
					switch (recordType)
					{
						case RecordType.SZTYPE:
							{
								SymbolFilter filter = new SymbolFilter();
								filter.symbolName = reader.ReadString();
								fields[column] = Scheme.FirstOrDefault(filter.MatchesSymbol);
								// Position counts bytes consumed within the record; a string
								// counts as one byte plus its character count.
								position += 1 + filter.symbolName.Length;
								break;
							}

						case RecordType.DOUBLETYPE:
							field = fields[column];
							decimal value = (decimal)reader.ReadDouble();

							if (field != null)
							{
								if (field == MarketDepthTableScheme.Ask)
									ask = value;
								if (field == MarketDepthTableScheme.Price)
									price = value;
								if (field == MarketDepthTableScheme.Bid)
									bid = value;
							}

							// Example: a 16-byte record holding two doubles loops twice (position
							// 8, then 16) and advances the column by 2.
							position += 8;
							break;

						case RecordType.BOOLTYPE:
						case RecordType.LTYPE:
						case RecordType.SHORTTYPE:
						case RecordType.USHORTTYPE:
						case RecordType.CUSTOM_ERR_EX:
							throw new InvalidOperationException(ResourceStrings.km(427170509));

						default:
							throw new ArgumentOutOfRangeException();
					}

					column++;
				}
				while (position < recordSize);

				LoggerHelper.LogDebug(this, ResourceStrings.km(427170384), row, price, bid, ask);
				// Quotes are keyed by price, with the flag false for an ask and true for a bid;
				// adding a price already present makes SortedDictionary.Add throw.
				if (ask != 0)
					quotes.Add(price, new Tuple<bool, decimal>(false, ask));
				if (bid != 0)
					quotes.Add(price, new Tuple<bool, decimal>(true, bid));
			}
			while (column < columnCount);
		}

		Message message = new(Scheme);
		message.Add(SchemaFields.SymbolField, symbol);
		message.Add(SchemaFields.QuotesField, quotes);
		RaiseMessageReceived(message);
	}
	#endregion Overrides

	#region Internal types

	private sealed class SymbolFilter
	{
		#region Methods

		#region Internal Methods

		/// <summary>
		/// Matches a scheme field whose name CompareInv accepts against the string read from the
		/// record.
		/// </summary>
		public bool MatchesSymbol(Field field)
		{
			return field.Name.CompareInv(this.symbolName);
		}

		#endregion Internal methods
		public string symbolName;
		#endregion Methods
	}
	#endregion
}
