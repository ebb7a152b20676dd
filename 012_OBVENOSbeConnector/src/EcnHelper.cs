using System;

namespace OBVENO.SbeConnector
{
    /// <summary>Venue codes carried in the one-byte Ecn fields.</summary>
    public enum EcnId : byte
    {
        None = 0
    }

    /// <summary>Maps an order route or ECN name to its wire code and back.</summary>
    public static class EcnHelper
    {
        /// <summary>An empty or unknown name gives None.</summary>
        public static EcnId ToEcn(this string name)
        {
            return !string.IsNullOrWhiteSpace(name) && Enum.TryParse(name, true, out EcnId ecn) ? ecn : EcnId.None;
        }

        /// <summary>None gives null (no venue).</summary>
        public static string ToEcn(this EcnId ecn)
        {
            return ecn == EcnId.None ? null : ecn.ToString();
        }
    }
}
