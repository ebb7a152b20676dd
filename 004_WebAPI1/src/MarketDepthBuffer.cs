/*
 * Collects order-book level updates for one security at a time, keeps the current level at each
 * price, and hands out the changes in batches. Update writes each addition, replacement or removal
 * into a per-security change list and sorted price map. Flush drains that list and raises the
 * depth-changed callback when it is non-empty. Reset only forgets the current security; stored
 * levels stay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.DataFeedsCore;
using Extensions = OBVENO.Common.Extensions;

internal sealed class MarketDepthBuffer
{
	private readonly Dictionary<Security, SecurityDepth> states = new Dictionary<Security, SecurityDepth>();
	private Security security;
	private Action<IEnumerable<MarketDepth>> depthChanged;

	public void AddDepthChanged(Action<IEnumerable<MarketDepth>> value)
	{
		// Lock-free subscribe: it retries Combine against the latest delegate until
		// CompareExchange confirms no other thread replaced it meanwhile.
		Action<IEnumerable<MarketDepth>> t2, t1 = depthChanged;
		do
		{
			t2 = t1;
			Action<IEnumerable<MarketDepth>> t3 = (Action<IEnumerable<MarketDepth>>)Delegate.Combine(t2, value);
			t1 = Interlocked.CompareExchange(ref depthChanged, t3, t2);
		} while (!ReferenceEquals(t1, t2));
	}

	public void RemoveDepthChanged(Action<IEnumerable<MarketDepth>> value)
	{
		Action<IEnumerable<MarketDepth>> t2, t1 = depthChanged;
		do
		{
			t2 = t1;
			Action<IEnumerable<MarketDepth>> t3 = (Action<IEnumerable<MarketDepth>>)Delegate.Remove(t2, value);
			t1 = Interlocked.CompareExchange(ref depthChanged, t3, t2);
		} while (!ReferenceEquals(t1, t2));
	}

	public void Reset()
	{
		security = null;
	}

	public ICollection<MarketDepth> Flush()
	{
		// Returns null, not an empty list, when no Update has run since construction or Reset.
		if (security == null)
			return null;
		SecurityDepth state = states[security];
		IList<MarketDepth> result = state.TakeChanges();
		if (result.Count != 0)
			depthChanged.SafeInvoke(result);
		return result;
	}

	public void Update(Security a, DateTime time, MarketDataType mdt, decimal price, int volume)
	{
		// The first Update after construction or Reset fixes the security, and a different one
		// throws until Reset is called.
		if (security != null && security != a)
			throw new Exception("Cannot process more than one security");
		security = a;
		SecurityDepth state = states.SafeGet(a, (Security key) => new SecurityDepth());
		if (volume != 0)
		{
			MarketDepth temp = state.GetLevel(price);
			// A price held with another type is first reported as removed by zeroing that same
			// stored object. For example, Bid 10×5 then Ask 10×3 with no Flush between leaves the
			// Bid object in the changes twice, both now reading 0, then Ask 3.
			if (temp != null && temp.Type != mdt)
			{
				temp.Volume = 0;
				state.AddChange(temp);
			}
			MarketDepth depth = new MarketDepth()
			{
				Security = a,
				Time = time,
				Price = price == 0 && temp != null ? temp.Price : price,
				Volume = volume,
				Type = mdt
			};
			state.AddChange(depth);
			state.SetLevel(price, depth);
		}
		else
		{
			MarketDepth old = state.GetLevel(price);
			if (old != null)
			{
				old.Volume = 0;
				state.AddChange(old);
			}
			state.RemoveLevel(price);
		}
	}

	private sealed class SecurityDepth
	{
		private readonly List<MarketDepth> changes = new List<MarketDepth>();
		private readonly SortedDictionary<decimal, MarketDepth> levels = new SortedDictionary<decimal, MarketDepth>();

		public SecurityDepth()
		{
		}

		public MarketDepth GetLevel(decimal price)
		{
			return levels.TryGetValue(price);
		}

		public void SetLevel(decimal price, MarketDepth depth)
		{
			levels[price] = depth;
		}

		public void RemoveLevel(decimal price)
		{
			levels.Remove(price);
		}

		public void AddChange(MarketDepth depth)
		{
			changes.Add(depth);
		}

		public IList<MarketDepth> TakeChanges()
		{
			// The list is copied before clearing, so later updates never alter a batch already
			// returned.
			List<MarketDepth> result = changes.ToList();
			changes.Clear();
			return result;
		}
	}
}
