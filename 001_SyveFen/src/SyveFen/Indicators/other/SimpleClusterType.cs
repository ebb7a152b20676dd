/*
 * Values a simple cluster can show, each tagged with a resource key. Numbers follow order, Bid 0
 * to Tick 3.
 */
using System;
using OBVENO.Common;
using OBVENO.Indicators;
using OBVENO.Types;

namespace SyveFen.Indicators.other
{
    [Serializable]
    public enum SimpleClusterType
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Bid")]
        Bid,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Ask")]
        Ask,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Volume")]
        Volume,
        /// <summary>
        /// The member is named Tick but uses the Ticks resource key.
        /// </summary>
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Ticks")]
        Tick
    }
}
