/*
 * Gathers a snapshot of one symbol into a single message: info, level 1 quote, volume, last trade,
 * greeks, and per-feed level 2 books and trade lists. Four synchronized Hashtables map a FeedId to
 * a MarketBook, EcnBook, EcnComboBook or TradeList, each a thin subclass of Hashtable or
 * ArrayList. Both Deserialize overloads walk the buffer in sequence, building nested messages
 * through one shared MessageFactory and merging entries into any book already held for a feed. The
 * length-prefixed format is bounds-checked by CheckLength, while the vTable format relies on fixed
 * record sizes. DeepCopy gives separate tables and nested messages, though the level 2 and trade
 * entries stay shared.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Collections;

using Garmedex;
using Garmedex.Types;

#endregion

namespace Garmedex.Messages
{
	public class MarketBook : Hashtable
	{
		public MarketBook()
		{
		}
	}

	public class EcnBook : Hashtable
	{
		public EcnBook()
		{
		}
	}

	public class EcnComboBook : Hashtable
	{
		public EcnComboBook()
		{
		}
	}


	public class TradeList : ArrayList
	{
		public TradeList()
			: base()
		{
		}
	}


	public class MsgSymbolData : MsgFeedSymbolBase
	{
		/// <summary>
		/// One factory is shared by every instance to create and re-parse nested messages.
		/// </summary>
		static readonly MessageFactory	s_oMsgFactory = new MessageFactory();


		//==================
		// Level2 Data
		//==================
		public Hashtable MarketBooks = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Keyed by FeedId. Each EcnBook maps the key taken from MsgLevel2.EcnOrder to its level 2
		/// entry.
		/// </summary>
		public Hashtable ECNBooks = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Only the vTable Deserialize fills this table. Entries are keyed by their Bid value, so
		/// two entries with the same bid replace each other.
		/// </summary>
		public Hashtable CombinedECNBooks = Hashtable.Synchronized(new Hashtable());
		// Trades should be only here. If has custom handlingit should implement separate private prop for trades
		public Hashtable Trades = Hashtable.Synchronized(new Hashtable());

		public	Property<int> SymbolsCount;
		public	MsgInfo Info;
		public	MsgLevel1 Level1;
		public	Property<uint> Volume;
		public	MsgTrade LastTrade;
		public MsgGreeksInfo GreeksInfo;
		public MsgGreeksLevel1 GreeksLevel1;
		public Property<double> VWAPValue;

		public Property<bool> UpdateMarketSorter;
		//Unusual Market Activity
		public Property <int> UpMoveSize;
		public Property <int> DownMoveSize;
		public Property <int> PrintMoveSize;

		//CHanges when new update came
		public Property <bool> Updated;

		public StringProperty LastError;


		#region Constructor / Destructor
		/// <summary>
		/// Static constructor
		/// </summary>
		static MsgSymbolData()
		{
			SetFieldIndex(typeof(MsgSymbolData));
		}

		/// <summary>
		/// constructor
		/// </summary>
		public MsgSymbolData()
		{
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		public MsgSymbolData(byte[] buffer, int offset) : base(buffer, offset)
		{
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		public MsgSymbolData(byte[] buffer, int index, bool vTable)
			: base(buffer, index, vTable) { }


		#endregion //Constructor /Destructor

		/// <summary>
		/// Makes deep copying
		/// </summary>
		/// <returns></returns>
		public MsgSymbolData	DeepCopy()
		{
			// MemberwiseClone copies references. For that reason the nested messages and tables
			// are rebuilt below; without that step the copy would share them with the source.
			MsgSymbolData oRet = (MsgSymbolData)	this.MemberwiseClone();

			//	Copy objects
			if (this.Info != null)
				oRet.Info = (MsgInfo)	s_oMsgFactory.Parse(this.Info.Serialize());
			// Nested messages are copied by serializing to the indexed format and parsing the
			// bytes back through the factory. Each nested type's Serialize must therefore
			// round-trip all of its fields.
			if (this.Level1 != null)
				oRet.Level1 = (MsgLevel1)	s_oMsgFactory.Parse(this.Level1.Serialize());
			if (this.LastTrade != null)
				oRet.LastTrade = (MsgTrade)	s_oMsgFactory.Parse(this.LastTrade.Serialize());
			if (this.MarketBooks != null)
			{
				// Each feed gets a fresh synchronized table and a fresh MarketBook. The MsgLevel2
				// objects themselves are added by reference, so changing an entry changes it in
				// both copies.
				oRet.MarketBooks = Hashtable.Synchronized(new Hashtable());

				IDictionaryEnumerator	myEnumerator	=	this.MarketBooks.GetEnumerator();
				while (myEnumerator.MoveNext())
				{
					MarketBook	oMB = new MarketBook();
					oRet.MarketBooks.Add(myEnumerator.Key, oMB);

					foreach (MsgLevel2 oMM in ((MarketBook) myEnumerator.Value).Values)
					{
						// Entries are re-keyed on MarketMaker, the same key Deserialize uses to
						// fill the source.
						oMB.Add(oMM.MarketMaker.Value, oMM);
					}
				}
			}
			if (this.ECNBooks != null)
			{
				oRet.ECNBooks = Hashtable.Synchronized(new Hashtable());

				IDictionaryEnumerator	myEnumerator	=	this.ECNBooks.GetEnumerator();
				while (myEnumerator.MoveNext())
				{
					EcnBook	oMB = new EcnBook();
					oRet.ECNBooks.Add(myEnumerator.Key, oMB);

					foreach (MsgLevel2 oMM in ((EcnBook) myEnumerator.Value).Values)
					{
						oMB.Add(oMM.EcnOrder.Value, oMM);
					}
				}
			}
			if (this.CombinedECNBooks != null)
			{
				oRet.CombinedECNBooks = Hashtable.Synchronized(new Hashtable());

				IDictionaryEnumerator	myEnumerator	=	this.CombinedECNBooks.GetEnumerator();
				while (myEnumerator.MoveNext())
				{
					EcnComboBook	oMB = new EcnComboBook();
					oRet.CombinedECNBooks.Add(myEnumerator.Key, oMB);

					foreach (DictionaryEntry oEntry in (EcnComboBook) myEnumerator.Value)
					{
						// Combined books are copied entry by entry under their original keys.
						oMB.Add(oEntry.Key, oEntry.Value);
					}
				}
			}
			if (this.Trades != null)
			{
				oRet.Trades = Hashtable.Synchronized(new Hashtable());

				IDictionaryEnumerator	myEnumerator	=	this.Trades.GetEnumerator();
				while (myEnumerator.MoveNext())
				{
					TradeList	oMB = new TradeList();
					oRet.Trades.Add(myEnumerator.Key, oMB);

					foreach (MsgTrade oTrade in (TradeList) myEnumerator.Value)
					{
						oMB.Add(oTrade);
					}
				}
			}

			if (this.GreeksLevel1 != null)
				oRet.GreeksLevel1 = (MsgGreeksLevel1)	s_oMsgFactory.Parse(this.GreeksLevel1.Serialize());
			if (this.GreeksInfo != null)
				oRet.GreeksInfo = (MsgGreeksInfo)	s_oMsgFactory.Parse(this.GreeksInfo.Serialize());

			return oRet;
		}


		#region Properties
		#endregion // Properties

		/// <summary>
		/// Performs deserialization from C#
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		public override void Deserialize(byte[] buffer, int index)
		{
			// Skipping MsgHeader
			int offset = 12 + index;

			// FeedId
			FeedID = BitConverter.ToInt32(buffer, offset);
			offset += 4;

			// Symbol
			char x;
			// Reads one byte per character until a zero byte; the loop also stops when offset
			// reaches the buffer end. For example, bytes 'A', 'B', 0 give "AB" and leave offset
			// just past the zero. Characters are appended to any Symbol already set, so Symbol
			// must be empty, as after Clear, before this runs.
			while (true)
			{
				x = (char) buffer[offset++];
				if (x == 0 || offset >= buffer.Length) break;
				if (!String.IsNullOrEmpty(Symbol.Value))
					Symbol = Symbol + x.ToString(CultureInfo.InvariantCulture);
				else
					Symbol = x.ToString(CultureInfo.InvariantCulture);
			}

			// SymbolsCount
			SymbolsCount = BitConverter.ToInt32(buffer, offset);
			offset += 4;

			// Each nested message holds its own total length 4 bytes past its start. That length
			// is read first so offset can jump over the whole record; a record at 40 with length
			// 96 moves offset to 136.
			int len;
			// Info
			len = BitConverter.ToInt32(buffer, offset + 4);
			Info = (MsgInfo) s_oMsgFactory.Create(typeof(MsgInfo));
			Info.Deserialize(buffer, offset);
			// CheckLength throws on a length of zero or less, or one that runs past the buffer.
			// This keeps a bad length from looping in place or reading beyond the end.
			offset += CheckLength(buffer, offset, len);

			// Level1
			len = BitConverter.ToInt32(buffer, offset + 4);
			Level1 = (MsgLevel1) s_oMsgFactory.Create(typeof(MsgLevel1));
			Level1.Deserialize(buffer, offset);
			offset += CheckLength(buffer, offset, len);

			// Volume
			Volume = BitConverter.ToUInt32(buffer, offset);
			offset += 4;

			// LastTrade
			len = BitConverter.ToInt32(buffer, offset + 4);
			LastTrade = (MsgTrade) s_oMsgFactory.Create(typeof(MsgTrade));
			LastTrade.Deserialize(buffer, offset);
			offset += CheckLength(buffer, offset, len);

			// Market Books
			int marketBooksLength = BitConverter.ToInt32(buffer, offset);
			offset += 4;
			for (int i = 0; i < marketBooksLength; i++)
			{
				FeedId feedId = (FeedId) BitConverter.ToInt32(buffer, offset);
				offset += 4;
				int bookLength = BitConverter.ToInt32(buffer, offset);
				offset += 4;

				// A book already stored for the feed is reused, so entries with the same
				// MarketMaker are overwritten and the rest are kept. If MarketBooks is null, the
				// entries are still parsed so offset keeps moving, but they are then dropped.
				MarketBook	marketBook = (MarketBooks == null ? null : (MarketBook) MarketBooks[feedId]);
				if (marketBook == null)
				{
					marketBook = new MarketBook();
					if (MarketBooks != null)
						MarketBooks[feedId] = marketBook;
				}

				for (int j = 0; j < bookLength; j++)
				{
					MsgLevel2 level2 = (MsgLevel2) s_oMsgFactory.Create(typeof(MsgLevel2));
					level2.Deserialize(buffer, offset);
					marketBook[level2.MarketMaker.Value] = level2;
					offset += CheckLength(buffer, offset, level2.IncomingMessageLength);
				}
			}

			// ECN Books
			int ecnBooksLength = BitConverter.ToInt32(buffer, offset);
			offset += 4;
			for (int i = 0; i < ecnBooksLength; i++)
			{
				FeedId feedId = (FeedId) BitConverter.ToInt32(buffer, offset);
				offset += 4;
				int bookLength = BitConverter.ToInt32(buffer, offset);
				offset += 4;

				EcnBook	ecnBook = (ECNBooks == null ? null : (EcnBook) ECNBooks[feedId]);
				if (ecnBook == null)
				{
					ecnBook = new EcnBook();
					if (ECNBooks != null)
						ECNBooks[feedId] = ecnBook;
				}

				for (int j = 0; j < bookLength; j++)
				{
					MsgLevel2 level2 = (MsgLevel2) s_oMsgFactory.Create(typeof(MsgLevel2));
					level2.Deserialize(buffer, offset);
					ecnBook[level2.EcnOrder.Value] = level2;
					offset += CheckLength(buffer, offset, level2.IncomingMessageLength);
				}
			}

			// Trades
			int tradesLength = BitConverter.ToInt32(buffer, offset);
			offset += 4;
			for (int i = 0; i < tradesLength; i++)
			{
				FeedId feedId = (FeedId) BitConverter.ToInt32(buffer, offset);
				offset += 4;
				int tradesListLength = BitConverter.ToInt32(buffer, offset);
				offset += 4;

				TradeList	list = (Trades == null ? null : (TradeList) Trades[feedId]);
				if (list == null)
				{
					list = new TradeList();
					if (Trades != null)
						Trades[feedId] = list;
				}

				for (int j = 0; j < tradesListLength; j++)
				{
					MsgTrade trade = (MsgTrade) s_oMsgFactory.Create(typeof(MsgTrade));
					trade.Deserialize(buffer, offset);
					list.Add(trade);
					offset += CheckLength(buffer, offset, trade.IncomingMessageLength);
				}
			}

			// GreeksLevel1
			len = BitConverter.ToInt32(buffer, offset + 4);
			GreeksLevel1 = (MsgGreeksLevel1) s_oMsgFactory.Create(typeof(MsgGreeksLevel1));
			GreeksLevel1.Deserialize(buffer, offset);
			offset += CheckLength(buffer, offset, len);

			// GreeksInfo
			GreeksInfo = (MsgGreeksInfo)s_oMsgFactory.Create(typeof(MsgGreeksInfo));
			GreeksInfo.Deserialize(buffer, offset);

		}

		/// <summary>
		/// Performs deserialization, to handle streaming messages from Traders
		/// </summary>
		/// <param name="buff"></param>
		/// <param name="index"></param>
		public override void Deserialize(byte[] buff, Int32 index, bool vTable)
		{
			base.Deserialize(buff, index, vTable);
			
			try
			{
				// Records here have fixed sizes. After the base block and 4 skipped bytes come
				// Info (248), Level1 (72), a volume message (44) and LastTrade (72), so with the
				// base block ending at i0 the book count is read at i0+440.
				Int32 i = index + base.OldSize(vTable);

				i += 4;

				// Info
				byte[] infoData = new Byte[248];
				// Each fixed record is copied into its own array so the nested Deserialize can
				// read it at offset 0. Array.Copy throws if the buffer is too short, and the catch
				// below absorbs that.
				Array.Copy(buff, i, infoData, 0, 248);
				Info = (MsgInfo) s_oMsgFactory.Create(typeof(MsgInfo));
				Info.Deserialize(infoData, 0, vTable);
				i += 248;
				
				if(Info == null)
					System.Console.WriteLine("a");

				byte[] l1data = new Byte[72];
				Array.Copy(buff, i, l1data, 0, 72);
				Level1 = (MsgLevel1) s_oMsgFactory.Create(typeof(MsgLevel1));
				Level1.Deserialize(l1data, 0, vTable);
				i += 72;

				byte[] voldata = new Byte[44];
				Array.Copy(buff, i, voldata, 0, 44);
				MsgVolume vol = (MsgVolume) s_oMsgFactory.Create(typeof(MsgVolume));
				vol.Deserialize(voldata, 0, vTable);
				// Only the Volume value of the 44-byte volume record is kept.
				Volume = vol.Volume;
				i += 44;
				
				byte[] ltdata = new Byte[72];
				Array.Copy(buff, i, ltdata, 0, 72);
				LastTrade = (MsgTrade) s_oMsgFactory.Create(typeof(MsgTrade));
				LastTrade.Deserialize(ltdata, 0, vTable);
				i += 72;

				// Market Books
				int marketBooksLength = BitConverter.ToInt32(buff, i);
				i += 4;
				for (int j = 0; j < marketBooksLength; j++)
				{
					FeedId feedId = (FeedId) BitConverter.ToInt32(buff, i);
					i += 4;
					int bookLength = BitConverter.ToInt32(buff, i);
					i += 4;

					MarketBook	marketBook = (MarketBooks == null ? null : (MarketBook) MarketBooks[feedId]);
					if (marketBook == null)
					{
						marketBook = new MarketBook();
						if (MarketBooks != null)
							MarketBooks[feedId] = marketBook;
					}

					// One 60-byte scratch array is refilled for every level 2 record of this book.
					byte[] mbData = new Byte[60];
					for (int k = 0; k < bookLength; k++)
					{
						Array.Copy(buff, i, mbData, 0, 60);
						MsgLevel2 level2 = (MsgLevel2) s_oMsgFactory.Create(typeof(MsgLevel2));
						level2.Deserialize(mbData, 0, vTable);
						marketBook[level2.MarketMaker.Value] = level2;
						i += 60;
					}
				}
				
				//=======================================
				// Level 2 streaming trough classic socket
				//=======================================

				// ECN Books
				int ecnBooksLength = BitConverter.ToInt32(buff, i);
				i += 4;
				for (int j = 0; j < ecnBooksLength; j++)
				{
					FeedId feedId = (FeedId) BitConverter.ToInt32(buff, i);
					i += 4;
					int bookLength = BitConverter.ToInt32(buff, i);
					i += 4;

					EcnBook ecnBook = (ECNBooks == null ? null : (EcnBook) ECNBooks[feedId]);
					if (ecnBook == null)
					{
						ecnBook = new EcnBook();
						if (ECNBooks != null)
							ECNBooks[feedId] = ecnBook;
					}

					byte[] ecnlvl2Data = new Byte[60];
					for (int k = 0; k < bookLength; k++)
					{
						Array.Copy(buff, i, ecnlvl2Data, 0, 60);
						MsgLevel2 level2 = (MsgLevel2) s_oMsgFactory.Create(typeof(MsgLevel2));
						level2.Deserialize(ecnlvl2Data, 0, vTable);
						ecnBook[level2.EcnOrder.Value] = level2;
						i += 60;
					}
				}

				// Combined ECN books
				int combinedEcnBooksLength = BitConverter.ToInt32(buff, i);
				i += 4;
				for (int j = 0; j < combinedEcnBooksLength; j++)
				{
					FeedId feedId = (FeedId) BitConverter.ToInt32(buff, i);
					i += 4;
					int combinedBookLength = BitConverter.ToInt32(buff, i);
					i += 4;

					// CombinedECNBooks must be non-null here, as must Trades below. Both are
					// indexed without the null checks used for the other books.
					EcnComboBook combinedEcnBook = (EcnComboBook) CombinedECNBooks[feedId];
					if (combinedEcnBook == null)
					{
						combinedEcnBook = new EcnComboBook();
						CombinedECNBooks[feedId] = combinedEcnBook;
					}

					byte[] cLvl2Data = new Byte[60];
					for (int k = 0; k < combinedBookLength; k++)
					{
						Array.Copy(buff, i, cLvl2Data, 0, 60);
						MsgLevel2 level2 = (MsgLevel2) s_oMsgFactory.Create(typeof(MsgLevel2));
						level2.Deserialize(cLvl2Data, 0, vTable);
						// Entries are keyed by bid value, so two records with the same bid leave
						// only the later one.
						combinedEcnBook[level2.Bid.Value] = level2;
						i += 60;
					}
				}

				// Trades
				int tradesLength = BitConverter.ToInt32(buff, i);
				i += 4;
				for (int j = 0; j < tradesLength; j++)
				{
					FeedId feedId = (FeedId) BitConverter.ToInt32(buff, i);
					i += 4;
					int tradesListLength = BitConverter.ToInt32(buff, i);
					i += 4;

					TradeList	list = (TradeList) Trades[feedId];
					if (list == null)
					{
						list = new TradeList();
						Trades[feedId] = list;
					}

					byte[] ltData = new Byte[72];
					for (int k = 0; k < tradesListLength; k++)
					{
						Array.Copy(buff, i, ltData, 0, 72);
						MsgTrade trade = (MsgTrade) s_oMsgFactory.Create(typeof(MsgTrade));
						trade.Deserialize(ltData, 0, vTable);
						list.Add(trade);
						i += 72;
					}
				}
			}
			catch(Exception e)
			{
				// Any failure is printed and swallowed. The message keeps whatever fields were
				// filled before the error, and the caller gets no exception.
				Console.WriteLine("bug: " + e);
			}
		}

		/// <summary>
		/// Method overriden is unused.
		/// </summary>
		/// <returns></returns>
		public override byte[] Serialize()
		{
			// Callers get a NotImplementedException carrying this type's name. DeepCopy never
			// calls this on the whole message, only Serialize on its nested messages.
			throw new NotImplementedException(GetType().Name);
		}
		/// <summary>
		/// Method overriden is unused.
		/// </summary>
		/// <returns></returns>
		public override byte[] ToByteArray(bool vTable)
		{
			throw new NotImplementedException(GetType().Name);
		}

		public override CS_MESSAGE Type
		{
			get { return CS_MESSAGE.SYMBOL_DATA; }
		}

		protected override int OldSize(bool vTable)
		{
			// Reports 34 bytes beyond the base block to callers of OldSize. The vTable Deserialize
			// above does not use it and walks its own fixed offsets instead.
			return base.OldSize (vTable) + 34;
		}

		private static int CheckLength(byte[] buffer, int offset, int length)
		{
			// With a 500-byte buffer, offset 480 and length 30, only 20 bytes remain, so this
			// throws. A length of 20 passes and is returned for the caller to add to its offset.
			if (length <= 0 || offset < 0 || length > buffer.Length - offset)
				throw new ArgumentOutOfRangeException("length");
			return length;
		}

	}
}
