/*
 * Builds a per-machine identifier by reading hardware properties through WMI, joining them with
 * strings looked up from ResourceStrings, and hashing the result with MD5 into uppercase hex. The
 * hash is computed on the first GetFingerprint call and then kept in a static field for the rest
 * of the process. Each component helper calls identifier with a WMI class and property name from
 * ResourceStrings and concatenates the results. A property read that throws, or a class with no
 * matching instance, adds an empty string instead of failing the whole fingerprint.
 */
using System.Management;
using System.Security.Cryptography;
using System.Text;

public sealed class HardwareFingerprint
{
    /// <summary>
    /// Cached hex digest returned by GetFingerprint. It stays empty until the first call computes
    /// it.
    /// </summary>
    private static string mMac = string.Empty;

    /// <summary>
    /// Returns biosId's concatenated values without hashing them.
    /// </summary>
    public static string GetDiskIds()
    {
        return biosId();
    }

    /// <summary>
    /// Returns baseId's concatenated values without hashing them.
    /// </summary>
    public static string GetProcessorIds()
    {
        return baseId();
    }

    /// <summary>
    /// Returns videoId's concatenated values without hashing them.
    /// </summary>
    public static string GetBiosIds()
    {
        return videoId();
    }

    public static string GetFingerprint()
    {
        if (string.IsNullOrEmpty(HardwareFingerprint.mMac))
        {
            // Order matters here: cpuId, biosId, baseId and videoId values, then macId, with
            // looked-up strings between some of them. Reordering or adding a component changes the
            // resulting hash on every machine.
            var data = ResourceStrings.LookupString(-1879451544) + cpuId() + ResourceStrings.LookupString(-1879451558) + biosId() + ResourceStrings.LookupString(-1879451574) + baseId() + videoId() + ResourceStrings.LookupString(-1879451590) + macId();

            HardwareFingerprint.mMac = GetMd5Hash(data);
        }

        return HardwareFingerprint.mMac;
    }

    private static string GetMd5Hash(string input)
    {
        var cryptoServiceProvider = new MD5CryptoServiceProvider();
        // ASCIIEncoding replaces each non-ASCII character with '?'. WMI values that differ only in
        // such characters therefore hash the same.
        var encoding = new ASCIIEncoding();
        var bytes = encoding.GetBytes(input);
        return GetMd5Hash(cryptoServiceProvider.ComputeHash(bytes));
    }

    private static string GetMd5Hash(byte[] input)
    {
        var result = string.Empty;
        for (var i = 0; i < input.Length; i++)
        {
            // hb holds the low nibble and lb the high nibble, and emitting lb first gives the
            // usual high-then-low hex order. For byte 0x3C, lb is 3 and hb is 12, producing "3C".
            int value = input[i];
            var hb = value & 0xf;
            var lb = (value >> 4) & 0xf;

            if (lb > 9)
            {
                // Values 10 to 15 map to 'A' to 'F' (65 is 'A'), so the output is uppercase.
                result += ((char)(lb - 10 + 65)).ToString();
            }
            else
            {
                result += lb.ToString();
            }

            if (hb > 9)
            {
                result += ((char)(hb - 10 + 65)).ToString();
            }
            else
            {
                result += hb.ToString();
            }

            // A looked-up string is inserted after every second byte except the last. A 16-byte
            // MD5 digest therefore yields eight groups of four hex characters with seven
            // insertions.
            if (((i + 1) != input.Length) && (((i + 1) % 2) == 0))
            {
                result += ResourceStrings.LookupString(-1879451605);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns wmiProperty of the first instance whose wmiMustBeTrue value, as text, equals a
    /// looked-up string. If no instance matches, it returns empty.
    /// </summary>
    private static string identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
    {
        var result = string.Empty;
        var moSearch = new ManagementClass(wmiClass);
        var moCollection = moSearch.GetInstances();

        foreach (ManagementObject mo in moCollection)
        {
            if (mo[wmiMustBeTrue].ToString() == ResourceStrings.LookupString(-1879451629) && (result == string.Empty))
            {
                try
                {
                    // If reading or converting the property throws, the exception is swallowed and
                    // the search moves on to the next instance.
                    result = mo[wmiProperty].ToString();
                    break;
                }
                catch
                {
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Same as the three-argument form but without the filter. The first instance whose property
    /// can be read wins, and a class with no instances yields empty.
    /// </summary>
    private static string identifier(string wmiClass, string wmiProperty)
    {
        var result = string.Empty;
        var moSearch = new ManagementClass(wmiClass);
        var moCollection = moSearch.GetInstances();

        foreach (ManagementObject mo in moCollection)
        {
            if (result == string.Empty)
            {
                try
                {
                    result = mo[wmiProperty].ToString();
                    break;
                }
                catch
                {
                }
            }
        }

        return result;
    }

    private static string cpuId()
    {
        // Tries several properties of the same class in turn until one is non-empty. If the first
        // two are empty, the third is used, or the fourth when the third is also empty, and a
        // fifth property is then appended.
        var retVal = identifier(ResourceStrings.LookupString(-1879451624), ResourceStrings.LookupString(-1879450638));
        if (retVal == string.Empty)
        {
            retVal = identifier(ResourceStrings.LookupString(-1879451624), ResourceStrings.LookupString(-1879450653));
            if (retVal == string.Empty)
            {
                retVal = identifier(ResourceStrings.LookupString(-1879451624), ResourceStrings.LookupString(-1879450671));
                if (retVal == string.Empty)
                {
                    retVal = identifier(ResourceStrings.LookupString(-1879451624), ResourceStrings.LookupString(-1879450682));
                }

                retVal += identifier(ResourceStrings.LookupString(-1879451624), ResourceStrings.LookupString(-1879450701));
            }
        }

        return retVal;
    }

    private static string biosId()
    {
        // Joins six properties of one WMI class with no separators, so an empty property simply
        // shortens the string.
        return identifier(ResourceStrings.LookupString(-1879450705), ResourceStrings.LookupString(-1879450682)) + identifier(ResourceStrings.LookupString(-1879450705), ResourceStrings.LookupString(-1879450722)) + identifier(ResourceStrings.LookupString(-1879450705), ResourceStrings.LookupString(-1879450762)) + identifier(ResourceStrings.LookupString(-1879450705), ResourceStrings.LookupString(-1879450771)) + identifier(ResourceStrings.LookupString(-1879450705), ResourceStrings.LookupString(-1879450790)) + identifier(ResourceStrings.LookupString(-1879450705), ResourceStrings.LookupString(-1879450808));
    }

    private static string diskId()
    {
        return identifier(ResourceStrings.LookupString(-1879450822), ResourceStrings.LookupString(-1879450860)) + identifier(ResourceStrings.LookupString(-1879450822), ResourceStrings.LookupString(-1879450682)) + identifier(ResourceStrings.LookupString(-1879450822), ResourceStrings.LookupString(-1879450856)) + identifier(ResourceStrings.LookupString(-1879450822), ResourceStrings.LookupString(-1879450872));
    }

    private static string baseId()
    {
        return identifier(ResourceStrings.LookupString(-1879450905), ResourceStrings.LookupString(-1879450860)) + identifier(ResourceStrings.LookupString(-1879450905), ResourceStrings.LookupString(-1879450682)) + identifier(ResourceStrings.LookupString(-1879450905), ResourceStrings.LookupString(-1879450671)) + identifier(ResourceStrings.LookupString(-1879450905), ResourceStrings.LookupString(-1879450771));
    }

    private static string videoId()
    {
        return identifier(ResourceStrings.LookupString(-1879450927), ResourceStrings.LookupString(-1879450955)) + identifier(ResourceStrings.LookupString(-1879450927), ResourceStrings.LookupString(-1879450671));
    }

    private static string macId()
    {
        // Uses the filtered lookup, so only an instance that passes the looked-up condition
        // supplies the value.
        return identifier(ResourceStrings.LookupString(-1879450975), ResourceStrings.LookupString(-1879450999), ResourceStrings.LookupString(-1879451016));
    }
}
