namespace OBVENO.SmartCOMConnector
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using OBVENO.Common;
	using OBVENO.DataFeedsCore;

	/// <summary>
	/// Collects the book rows of each security and, per batch, gives what changed since the last one:
	/// new or resized levels, and levels not sent again (or that changed side) with volume 0.
	/// </summary>
	internal sealed class DepthAggregator
	{
		private sealed class Book
		{
			public readonly Dictionary<decimal, MarketDepth> Levels = new Dictionary<decimal, MarketDepth>();
			public readonly List<MarketDepth> Changes = new List<MarketDepth>();
			public readonly HashSet<decimal> Untouched = new HashSet<decimal>();
		}

		private readonly Dictionary<string, Book> _books = new Dictionary<string, Book>();

		public void AddDepth(string securityId, DateTime time, decimal price, int volume, MarketDataType type)
		{
			var depth = new MarketDepth { Time = time, Price = price, Volume = volume, Type = type };

			lock (_books)
			{
				var book = _books.SafeGet(securityId, k => new Book());
				var old = book.Levels.TryGetValue(price);

				if (old != null && old.Type == type && old.Volume == volume)
				{
					book.Untouched.Remove(price);
					return;
				}

				if (old != null && old.Type != type)
				{
					old.Volume = 0;
					book.Changes.Add(old);
				}

				book.Levels[price] = depth;
				book.Changes.Add(depth);
				book.Untouched.Remove(price);
			}
		}

		public ICollection<MarketDepth> GetCopy(string securityId)
		{
			lock (_books)
			{
				var book = _books.SafeGet(securityId, k => new Book());

				// Equal counts: no row came since the last batch, so the book is kept as it is.
				if (book.Untouched.Count != book.Levels.Count)
				{
					foreach (var depth in book.Untouched.Select(p => book.Levels[p]).ToArray())
					{
						depth.Volume = 0;
						book.Changes.Add(depth);
						book.Levels.Remove(depth.Price);
					}

					book.Untouched.Clear();
					book.Untouched.UnionWith(book.Levels.Keys);
				}

				var changes = book.Changes.ToArray();
				book.Changes.Clear();
				return changes;
			}
		}
	}
}
