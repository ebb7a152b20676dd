/*
 * Stores, for each period index, a map from integer price level to a pair of regions, and returns
 * the levels of one period that fall inside a price range. Storage only happens when the
 * constructor flag is true. BeginPeriod must come before AddLevel, which always writes to the
 * period begun most recently.
 */
using System;
using System.Collections.Generic;
using System.Linq;

	public sealed class LevelCache
	{
	    private Dictionary<int, Tuple<ClickableRegion, ClickableRegion>> currentPriorityDictionary;
	    private bool priorityIgnoreTpSl;
	    private Dictionary<int, Dictionary<int, Tuple<ClickableRegion, ClickableRegion>>> dictionary = new Dictionary<int, Dictionary<int, Tuple<ClickableRegion, ClickableRegion>>>();

	    public LevelCache(bool ignore)
	    {
	        this.priorityIgnoreTpSl = ignore;
	    }

	    public void BeginPeriod(int index)
	    {
	        if (!this.priorityIgnoreTpSl)
	            return;
	        Dictionary<int, Tuple<ClickableRegion, ClickableRegion>> dictionary = new Dictionary<int, Tuple<ClickableRegion, ClickableRegion>>();
	        // Dictionary.Add throws if the same period index is begun twice, and AddLevel likewise
	        // throws on a repeated level.
	        this.dictionary.Add(index, dictionary);
	        this.currentPriorityDictionary = dictionary;
	    }

	    public List<KeyValuePair<int, Tuple<ClickableRegion, ClickableRegion>>> GetLevelsInRange(int index, decimal minPrice, decimal maxPrice)
	    {
	        // The indexer throws KeyNotFoundException for a period that was never begun, so call
	        // HasPeriod first; both bounds are inclusive, so levels 10, 12 and 15 with a range of
	        // 11 to 15 give 12 and 15.
	        return this.dictionary[index].Where<KeyValuePair<int, Tuple<ClickableRegion, ClickableRegion>>>((Func<KeyValuePair<int, Tuple<ClickableRegion, ClickableRegion>>, bool>) (p =>
	        {
	            decimal key = (decimal)p.Key;
	            return key <= maxPrice && key >= minPrice;
	        })).ToList<KeyValuePair<int, Tuple<ClickableRegion, ClickableRegion>>>();
	    }

	    public bool HasPeriod(int index)
	    {
	        return this.dictionary.ContainsKey(index);
	    }

	    public void AddLevel(int index, ClickableRegion tpLevel, ClickableRegion slLevel)
	    {
	        if (!this.priorityIgnoreTpSl)
	            return;
	        this.currentPriorityDictionary.Add(index, new Tuple<ClickableRegion, ClickableRegion>(tpLevel, slLevel));
	    }
	}
