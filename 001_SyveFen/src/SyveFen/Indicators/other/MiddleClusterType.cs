/*
 * Values a middle cluster can show, each tagged with a resource key for its display name. Values
 * follow declaration order, Bid 0 to Time 5.
 */
using System;
using OBVENO.Common;
using OBVENO.Indicators;
using OBVENO.Types;

namespace SyveFen.Indicators.other
{
    [Serializable]
    public enum MiddleClusterType
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Bid")]
        Bid,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Ask")]
        Ask,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Delta")]
        Delta,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Volume")]
        Volume,
        /// <summary>
        /// The member is named Tick but uses the Ticks resource key.
        /// </summary>
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Ticks")]
        Tick,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Time")]
        Time
    }
}
