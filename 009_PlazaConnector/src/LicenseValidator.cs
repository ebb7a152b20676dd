/*
 * Derives a 64-bit key from the executing assembly's identity and the metadata tokens of its own
 * nested types, and keeps it in memory in XTEA-encrypted form. ComputeAssemblyKey first checks its
 * caller, then decrypts the cached value. Only when that value is zero does it gather the public
 * key token, the name bytes and eight bytes from two type-derived integers, hash them and encrypt
 * the result back. The nested seed sources call each other in a fixed chain, each mixing type
 * tokens through MixFunctions. Callers from another assembly or through reflection get zero or a
 * fixed value instead of the key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class LicenseValidator
{
    /// <summary>
    /// Shared cache for the computed key. It is also the lock object, so only one thread at a time
    /// computes and stores the key.
    /// </summary>
    static XteaCipher SaveHelper = new XteaCipher();

    /// <summary>
    /// NoInlining keeps this method as its own stack frame. GetCallingAssembly and the fixed frame
    /// index in IsValidStackFrame both depend on that frame.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long ComputeAssemblyKey()
    {
        // Запрещаем динамические вызовы
        if (Assembly.GetCallingAssembly() != typeof(LicenseValidator).Assembly ||
            !HasValidStackTrace())
            return 0;

        lock (SaveHelper)
        {
            // A decrypted zero means nothing has been stored yet, because the constructor encrypts
            // zero. A computed key that itself came out as zero would be recomputed on every call.
            long value = SaveHelper.Decrypt();
            if (value == 0)
            {
                // The list starts with the public key token, if any, and the UTF-16 name bytes.
                // For example, an 8-byte token and a 10-character name give 28 bytes before the
                // eight appended below.
                List<byte> list = GetListFromHash(Assembly.GetExecutingAssembly());
                {
                    int cToken = Enc(typeof(LicenseValidator));
                    int pToken = CipherKeySource.ComputeCipherKey();
                    // Interleaves the four bytes of each integer in a fixed order, starting with
                    // the high byte of cToken. Any change to this order changes the key.
                    list.Add((byte)(cToken >> 24));
                    list.Add((byte)(pToken >> 8));
                    list.Add((byte)(cToken >> 16));
                    list.Add((byte)(pToken >> 24));
                    list.Add((byte)(cToken >> 8));
                    list.Add((byte)(pToken));
                    list.Add((byte)(cToken));
                    list.Add((byte)(pToken >> 16));
                }

                int count = list.Count;
                ulong v = 0;
                // For each byte, the loop adds it, adds a 20-bit left shift, then folds in a
                // 12-bit right shift, with ulong arithmetic wrapping. Each consumed byte is then
                // overwritten with zero.
                for (int i = 0; i != count; i++)
                {
                    v += list[i];
                    v += (v << 20);
                    v ^= (v >> 12);

                    list[i] = 0;
                }

                // These final shifts spread the influence of the last bytes over all 64 bits. When
                // the result is cast to long, a set top bit gives a negative key.
                v += (v << 6);
                v ^= (v >> 22);
                v += (v << 30);

                value = (long)v;

                // XORed in after hashing, so the stored key differs from the raw hash by exactly
                // this value.
                const long tweak = 1193936280628997684L;
                value ^= tweak;

                SaveHelper.Encrypt(value);
            }
            return value;
        }
    }

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool HasValidStackTrace()
    {
        if (!IsValidStackFrame())
            return false;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsValidStackFrame()
    {
        // Frame 0 is this method, frame 1 is HasValidStackTrace and frame 2 is the checking
        // method, so frame 3 is whoever called that method. NoInlining on each of them keeps this
        // count fixed.
        StackTrace stackStrace = new StackTrace();
        StackFrame calleeFrame = stackStrace.GetFrame(3);

        var method = calleeFrame == null ? null : calleeFrame.GetMethod();
        var type = method == null ? null : method.DeclaringType;
        // A RuntimeMethodHandle frame here means the call arrived through reflection invoke. A
        // missing frame or method also fails, as does a caller declared in another assembly.
        if (type == typeof(RuntimeMethodHandle))
            return false;
        if (type == null)
            return false;
        if (type.Assembly != typeof(LicenseValidator).Assembly)
            return false;
        return true;
    }

    static List<byte> GetListFromHash(Assembly assembly)
    {
        List<byte> list = new List<byte>();
        {
            byte[] publicKeyToken;
            AssemblyName name;
            try
            {
                // GetName can throw for some assemblies; in that case the display name in FullName
                // is parsed instead.
                name = assembly.GetName();
            }
            catch
            {
                name = new AssemblyName(assembly.FullName);
            }
            publicKeyToken = name.GetPublicKeyToken();
            // An empty token is treated like no token, so an assembly without one adds only its
            // name bytes.
            if (publicKeyToken != null && publicKeyToken.Length == 0)
                publicKeyToken = null;
            if (publicKeyToken != null)
                list.AddRange(publicKeyToken);
            list.AddRange(Encoding.Unicode.GetBytes(name.Name));
        }
        return list;
    }

    static int Enc(Type type)
    {
        // The metadata token is fixed for a given build of the assembly but can differ between
        // builds.
        return type.MetadataToken;
    }

    #endregion

    #region Nested Class: BaseSeedSource

    private sealed class BaseSeedSource
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeBaseSeed()
        {
            // The sign and complement operators on each literal fold into constants at compile
            // time. The whole expression is unchecked, so overflow wraps.
            return unchecked(MixFunctions.MixNested(MixFunctions.MixWithSubtract(MixedSeedSource.ComputeMixedSeed() ^ -~~-~-~-~-527758449, Enc(typeof(TailSeedSource))), MixFunctions.MixWithAdd(Enc(typeof(CipherKeySource)) ^ Enc(typeof(SecondarySeedSource)), -~~-(-~~-(-~~1483623051)))));
        }
    }

    #endregion

    #region Nested Class: SecondarySeedSource

    private sealed class SecondarySeedSource
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSecondarySeed()
        {
            return MixFunctions.MixWithSubtract(Enc(typeof(SecondarySeedSource)), MixFunctions.MixNested(MixFunctions.MixWithAdd(Enc(typeof(FinalSeedSource)), Enc(typeof(CipherKeySource))), MixFunctions.MixNested(Enc(typeof(BaseSeedSource)) ^ unchecked(-~-~-~~-(-~~228840338)), FinalSeedSource.ComputeFinalSeed())));
        }
    }

    #endregion

    #region Nested Class: XteaCipher

    /// <summary>
    ///     Хранит значение в памяти в зашифрованном виде
    /// </summary>
    private sealed class XteaCipher
    {
        #region Fields

        private const int KeyPart0 = 0;
        private const int KeyPart1 = 0;
        private const int KeyPart2 = 0;
        private const int KeyPart3 = 0;

        int _part1;
        int _part2;

        #endregion

        #region Constructor

        internal XteaCipher()
        {
            // Stores an encrypted zero, so the first Decrypt yields the marker that
            // ComputeAssemblyKey treats as not yet computed.
            Encrypt(0);
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long Decrypt()
        {
            // Callers rejected by either check get a fixed value instead of the stored one.
            if (Assembly.GetCallingAssembly() != typeof(XteaCipher).Assembly)
                return 2918384L;
            if (!HasValidStackTrace())
                return 2918384L;

            int[] arrayKey = new int[4];
            arrayKey[3] = KeyPart3;
            arrayKey[1] = KeyPart1;
            arrayKey[2] = KeyPart2;
            arrayKey[0] = KeyPart0;

            unchecked
            {
                int p_1 = _part1;
                int p_2 = _part2;

                int delta = (int)0x9E3779B9;
                // Decryption starts from the sum reached after 32 encryption rounds, which is 32
                // times delta wrapped to 32 bits. It then runs the rounds backwards, undoing the
                // second half before the first in each round.
                var sTotal = (int)0xC6EF3720;

                for (int i = 0; i != 32; i++)
                {
                    p_2 -= ((p_1 << 4) ^ (p_1 >> 5)) + p_1 ^ sTotal + arrayKey[sTotal >> 11 & 3];
                    sTotal -= delta;
                    p_1 -= (p_2 << 4 ^ p_2 >> 5) + p_2 ^ sTotal + arrayKey[sTotal & 3];
                }
                // Clears the local key copy once it has been used.
                for (int i = 0; i != 4; i++)
                    arrayKey[i] = 0;
                // Rebuilds the long with _part2 as the high half and _part1 as the low half,
                // matching how Encrypt split it.
                ulong value = (ulong)p_2 << 32;
                value |= (uint)p_1;
                return (long)value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Encrypt(long value)
        {
            // For rejected callers, the previously stored halves stay untouched.
            if (Assembly.GetCallingAssembly() != typeof(XteaCipher).Assembly)
                return;
            if (!HasValidStackTrace())
                return;

            int[] arrayKey = new int[4];

            arrayKey[1] = KeyPart1;
            arrayKey[0] = KeyPart0;
            arrayKey[2] = KeyPart2;
            arrayKey[3] = KeyPart3;

            unchecked
            {
                int i0, i1, sTotal;
                int delta = (int)0x9E3779B9;

                int v0, v1;
                v0 = (int)value;
                v1 = (int)(value >> 32);

                sTotal = 0;

                for (i0 = 0; i0 != 32; i0++)
                {
                    // Because + binds tighter than ^, each step XORs the shifted-and-added half
                    // with sTotal plus a key word. That word is chosen by the low bits of sTotal
                    // or by bits 11 and 12.
                    v0 += ((v1 << 4) ^ (v1 >> 5)) + v1 ^ sTotal + arrayKey[(sTotal) & 3];
                    sTotal += delta;
                    v1 += ((v0 << 4) ^ (v0 >> 5)) + v0 ^ sTotal + arrayKey[(sTotal >> 11) & 3];
                }
                for (i1 = 0; i1 != 4; i1++)
                    arrayKey[i1] = 0;

                // Only the two encrypted halves are kept; the plain value is not stored.
                _part1 = v0;
                _part2 = v1;
            }
        }

        #endregion
    }

    #endregion

    #region Nested Class: MixFunctions

    private static class MixFunctions
    {
        internal static int MixWithSubtract(int a, int b)
        {
            return a ^ (b - unchecked(-~-~-~~-~511523503));
        }

        internal static int MixWithAdd(int a, int b)
        {
            int left = a - unchecked(-~~-(-~-~-~~-1923125836));
            return left ^ (b + ~unchecked(-(-~~-~-(-~~1373816537))));
        }

        internal static int MixNested(int a, int b)
        {
            // Mixes a with b minus a constant and with a minus b, so swapping the two arguments
            // changes the result.
            int shifted = b - unchecked(-~~-~-~-~-~-381166392);
            return a ^ (shifted ^ (a - b));
        }
    }

    #endregion

    #region Nested Class: CipherKeySource

    private sealed class CipherKeySource
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeCipherKey()
        {
            // CipherKeySource calls SecondarySeedSource, which calls FinalSeedSource, which calls
            // BaseSeedSource and MixedSeedSource. MixedSeedSource calls TailSeedSource, which
            // calls no other source, so the chain ends there.
            return MixFunctions.MixNested(MixFunctions.MixWithAdd(Enc(typeof(MixedSeedSource)), MixFunctions.MixNested(Enc(typeof(CipherKeySource)), Enc(typeof(FinalSeedSource)))), SecondarySeedSource.ComputeSecondarySeed());
        }
    }

    #endregion

    #region Nested Class: FinalSeedSource

    private sealed class FinalSeedSource
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeFinalSeed()
        {
            return MixFunctions.MixWithAdd(MixFunctions.MixWithAdd(BaseSeedSource.ComputeBaseSeed(), MixFunctions.MixWithSubtract(Enc(typeof(FinalSeedSource)), MixedSeedSource.ComputeMixedSeed())), Enc(typeof(SecondarySeedSource)));
        }
    }

    #endregion

    #region Nested Class: MixedSeedSource

    private sealed class MixedSeedSource
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeMixedSeed()
        {
            return MixFunctions.MixWithSubtract(Enc(typeof(BaseSeedSource)), Enc(typeof(TailSeedSource)) ^ MixFunctions.MixWithAdd(Enc(typeof(MixedSeedSource)), MixFunctions.MixNested(Enc(typeof(SecondarySeedSource)), TailSeedSource.ComputeTailSeed())));
        }
    }

    #endregion

    #region Nested Class: TailSeedSource

    private sealed class TailSeedSource
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeTailSeed()
        {
            // Built only from type tokens, so the result is fixed for a given build.
            return MixFunctions.MixNested(Enc(typeof(TailSeedSource)), MixFunctions.MixWithSubtract(Enc(typeof(CipherKeySource)), MixFunctions.MixWithAdd(Enc(typeof(MixedSeedSource)), MixFunctions.MixNested(Enc(typeof(BaseSeedSource)), MixFunctions.MixWithSubtract(Enc(typeof(FinalSeedSource)), Enc(typeof(SecondarySeedSource)))))));
        }
    }

    #endregion
}
