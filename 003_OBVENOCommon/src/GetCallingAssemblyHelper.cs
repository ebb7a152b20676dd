using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal static class LicenseValidator
{
    private static TeaCipher cipher = new TeaCipher();

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long GetAssemblyKey()
    {
        // Both checks must pass or the caller gets 0, so a zero return means either "refused" or a
        // key that really hashed to the stored mask. The first check limits callers to this
        // assembly. The second walks the stack.
        if (Assembly.GetCallingAssembly() != typeof(LicenseValidator).Assembly || !CheckCaller())
        {
            return 0;
        }

        // The lock covers both the read and the lazy write, so two threads can never derive and
        // store the key twice.
        lock (cipher)
        {
            long num = cipher.Decrypt();
            // A zero here means "not derived yet", because the constructor stores an encrypted 0.
            // A derived key that happened to be 0 would be recomputed on every call.
            if (num == 0)
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                List<byte> bytes = new List<byte>();
                AssemblyName name;
                try
                {
                    name = executingAssembly.GetName();
                }
                catch
                {
                    // This is a fallback for when GetName throws. It rebuilds the name from
                    // FullName, so the token and simple name still come from the same identity.
                    name = new AssemblyName(executingAssembly.FullName);
                }
                var key = name.GetPublicKeyToken();
                // An empty token and a null token both add no bytes.
                if (key != null && key.Length == 0)
                {
                    key = null;
                }
                if (key != null)
                {
                    bytes.AddRange(key);
                }
                
                bytes.AddRange(Encoding.Unicode.GetBytes(name.Name));
                uint token = (uint)(GetMetadataToken(typeof(LicenseValidator)));
                uint cons = (uint)TokenHashC.Compute();
                // The token and hash bytes are interleaved in a fixed order. Reordering them,
                // renaming the assembly, re-signing it, or changing LicenseValidator's metadata
                // token changes the key.
                bytes.Add((byte)(token >> 24));
                bytes.Add((byte)(cons >> 8));
                bytes.Add((byte)(token >> 16));
                bytes.Add((byte)(cons >> 24));
                bytes.Add((byte)(token >> 8));
                bytes.Add((byte)(cons));
                bytes.Add((byte)(token));
                bytes.Add((byte)(cons >> 16));

                int size = bytes.Count;
                ulong sum = 0;
                for (int i = 0; i != size; i++)
                {
                    // Each input byte is cleared right after it is mixed in. For a single byte 1:
                    // sum = 1, then 1 + (1 << 20) = 1048577, then 1048577 ^ 256 = 1048833.
                    sum += bytes[i];
                    sum += (sum << 20);
                    sum ^= (sum >> 12);
                    bytes[i] = 0x00;
                }

                // These final mixing steps run once over the whole sum, after the per-byte loop.
                sum += (sum << 6);
                sum ^= (sum >> 22);
                sum += (sum << 30);
                num = (long)sum;
                
                num ^= 6801577915176635106L;
                // Only the encrypted form is kept. Later calls decrypt it instead of hashing
                // again.
                cipher.Encrypt(num);
            }
            return num;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool CheckCaller()
    {
        if (!CheckCallStack())
        {
            return false;
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool CheckCallStack()
    {
        // Frame 0 is this method, 1 is CheckCaller, and 2 is the guarded method. Frame 3 is
        // whoever called that method. The NoInlining attributes keep this count fixed, and
        // inlining any of these methods would shift the frame being checked.
        StackTrace stackTrace = new StackTrace();

        MethodBase callingMethod;
        StackFrame callingFrame = stackTrace.GetFrame(3);

        callingMethod = callingFrame != null ? callingFrame.GetMethod() : null;
        var invokerType = callingMethod != null ? callingMethod.DeclaringType : null;

        // A frame declared on RuntimeMethodHandle is refused outright.
        if (invokerType == typeof(RuntimeMethodHandle))
        {
            return false;
        }

        // A missing frame is refused as well as a caller from another assembly.
        if (invokerType == null || invokerType.Assembly != typeof(LicenseValidator).Assembly)
        {
            return false;
        }

        return true;
    }

    private static int GetMetadataToken(Type type)
    {
        return type.MetadataToken;
    }

    /// <summary>
    /// This holds one 64-bit value as two ints, encrypted with 32 TEA rounds. Encrypt and Decrypt
    /// must use the same key and delta, or the value will not round-trip.
    /// </summary>
    private sealed class TeaCipher
    {
        private const int KeyPlaceholder = 0;

        private int low;
        private int high;

        internal TeaCipher()
        {
            // This seeds the stored value so that the first Decrypt yields 0, which tells
            // GetAssemblyKey to derive the key.
            Encrypt(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long Decrypt()
        {
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
                return 2918384;

            if (!LicenseValidator.CheckCaller())
                return 2918384;

            int[] key = new int[4];
            key[3] = KeyPlaceholder;
            key[1] = KeyPlaceholder;
            key[2] = KeyPlaceholder;
            key[0] = KeyPlaceholder;
            int y = low, z = high;
            // The starting sum is delta * 32 in 32-bit arithmetic. Decryption undoes the rounds
            // from the last one backwards.
            int index, sum = unchecked((int)0xC6EF3720), n = 32, delta = unchecked((int)0x9E3779B9);
            while (n-- != 0)
            {
                z -= (((y << 4) ^ (y >> 5)) + y) ^ (sum + key[(sum >> 11) & 3]);
                sum -= delta;
                y -= (((z << 4) ^ (z >> 5)) + z) ^ (sum + key[sum & 3]);
            }
            for (index = 0; index != 4; index++)
            {
                key[index] = 0x00000000;
            }
            unchecked
            {
                // The low half comes back through y and the high half through z, matching how
                // Encrypt split the value.
                ulong ret = ((ulong)z << 32);
                ret |= (uint)y;
                return (long)ret;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Encrypt(long val)
        {
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
                return;

            if (!LicenseValidator.CheckCaller())
                return;

            int[] key = new int[4];
            key[1] = KeyPlaceholder;
            key[0] = KeyPlaceholder;
            key[2] = KeyPlaceholder;
            key[3] = KeyPlaceholder;
            int sum = 0;
            // The value is split into a low int y and a high int z.
            int y = (int)val, z = (int)(val >> 32);
            const int delta = unchecked((int)0x9E3779B9);
            int n = 32, index;
            while (n-- != 0)
            {
                y += (((z << 4) ^ (z >> 5)) + z) ^ (sum + key[sum & 3]);
                sum += delta;
                z += (((y << 4) ^ (y >> 5)) + y) ^ (sum + key[(sum >> 11) & 3]);
            }
            for (index = 0; index != 4; index++)
            {
                key[index] = 0x00000000;
            }
            // The result is stored only after all rounds finish. A refused call leaves the
            // previous value untouched.
            low = y;
            high = z;
        }
    }

    /// <summary>
    /// The TokenHash classes call each other only in one direction, so Compute always terminates.
    /// Changing any of these types' metadata tokens changes the result.
    /// </summary>
    private sealed class TokenHashA
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return MixOps.XorCombine(MixOps.XorDifference(TokenHashE.Compute() ^ 527758446, GetMetadataToken(typeof(TokenHashF))), MixOps.SubtractXorSum(GetMetadataToken(typeof(TokenHashC)) ^ GetMetadataToken(typeof(TokenHashB)), -1952019233));
        }
    }

    private sealed class TokenHashB
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return MixOps.XorDifference(GetMetadataToken(typeof(TokenHashB)), MixOps.XorCombine(MixOps.SubtractXorSum(GetMetadataToken(typeof(TokenHashD)), GetMetadataToken(typeof(TokenHashC))), MixOps.XorCombine(GetMetadataToken(typeof(TokenHashA)) ^ -44205897, TokenHashD.Compute())));
        }
    }

    /// <summary>
    /// These helpers use unchecked int arithmetic, so their results wrap around rather than throw.
    /// </summary>
    private static class MixOps
    {
        internal static int XorDifference(int first, int value)
        {
            return first ^ (value + 2093734935);
        }

        internal static int SubtractXorSum(int first, int value)
        {
            return (first - 747262131) ^ (value - 1237084953);
        }

        internal static int XorCombine(int first, int value)
        {
            return first ^ ((value + 357277606) ^ (first - value));
        }
    }

    private sealed class TokenHashC
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return MixOps.XorCombine(MixOps.SubtractXorSum(GetMetadataToken(typeof(TokenHashE)), MixOps.XorCombine(GetMetadataToken(typeof(TokenHashC)), GetMetadataToken(typeof(TokenHashD)))), TokenHashB.Compute());
        }
    }

    private sealed class TokenHashD
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return MixOps.SubtractXorSum(MixOps.SubtractXorSum(TokenHashA.Compute(), MixOps.XorDifference(GetMetadataToken(typeof(TokenHashD)), TokenHashE.Compute())), GetMetadataToken(typeof(TokenHashB)));
        }
    }

    private sealed class TokenHashE
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return MixOps.XorDifference(GetMetadataToken(typeof(TokenHashA)), GetMetadataToken(typeof(TokenHashF)) ^ MixOps.SubtractXorSum(GetMetadataToken(typeof(TokenHashE)), MixOps.XorCombine(GetMetadataToken(typeof(TokenHashB)), TokenHashF.Compute())));
        }
    }

    private sealed class TokenHashF
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return MixOps.XorCombine(GetMetadataToken(typeof(TokenHashF)), MixOps.XorDifference(GetMetadataToken(typeof(TokenHashC)), MixOps.SubtractXorSum(GetMetadataToken(typeof(TokenHashE)), MixOps.XorCombine(GetMetadataToken(typeof(TokenHashA)), MixOps.XorDifference(GetMetadataToken(typeof(TokenHashD)), GetMetadataToken(typeof(TokenHashB)))))));
        }
    }
}

internal sealed class WeakEventHelper
{
    internal static void RaiseWeakEvents(List<WeakReference> v)
    {
        if (v != null)
        {
            // The dead entries are removed and the live handlers copied out before any are
            // invoked. A handler can then change or clear the list without disturbing this pass.
            var handlers = new EventHandler[v.Count];
            int handlerCount = 0;

            /*
             * It is important to copy all through the list before triggering
             * anything because we might also trigger a Clear() on the list in
             * the end.
             */
            for (int n = v.Count - 1; n >= 0; n--)
            {
                WeakReference wr = v[n];

                var handler = wr.Target as EventHandler;
                if (handler == null)
                {
                    v.RemoveAt(n);
                }
                else
                {
                    // we have to have a strong reference to this handler
                    handlers[handlerCount] = handler;
                    handlerCount++;
                }
            }

            // now it is safe to trigger all copied handlers
            for (int n = 0; n < handlerCount; n++)
            {
                EventHandler handler = handlers[n];
                // Handlers are raised with a null sender and EventArgs.Empty.
                handler(null, EventArgs.Empty);
            }
        }
    }

    internal static void AddRequerySuggestedHandlers(List<WeakReference> l)
    {
        if (l != null)
        {
            foreach (WeakReference wr in l)
            {
                EventHandler handler = wr.Target as EventHandler;
                if (handler != null)
                {
                    // Only live targets are attached. Dead references are left in the list.
                    System.Windows.Input.CommandManager.RequerySuggested += handler;
                }
            }
        }
    }

    internal static void RemoveRequerySuggestedHandlers(List<WeakReference> l)
    {
        if (l != null)
        {
            foreach (WeakReference wr in l)
            {
                EventHandler handler = wr.Target as EventHandler;
                if (handler != null)
                {
                    System.Windows.Input.CommandManager.RequerySuggested -= handler;
                }
            }
        }
    }

    /// <summary>
    ///  Add a weak event to the list
    /// </summary>
    internal static void AddWeakHandler(ref List<WeakReference> l, EventHandler handler)
    {
        // A capacity of -1 means the list is created with the default capacity.
        AddWeakHandler(ref l, handler, -1);
    }

    /// <summary>
    ///   Add a weak event to the list
    /// </summary> 
    internal static void AddWeakHandler(ref List<WeakReference> l, EventHandler handler, int capacity)
    {
        // The list is created lazily here and handed back to the caller through ref.
        if (l == null)
        {
            // Only allocate the list if we are actually going to put anything into it.
            l = (capacity > 0
                     ? new List<WeakReference>(capacity)  // Pre-allocate requested capacity.
                     : new List<WeakReference>()); // Let the list do its thing.
        }
        // A handler added twice gets two entries, and RemoveWeakHandler removes both.
        l.Add(new WeakReference(handler));
    }

    /// <summary>
    ///   Remove a weak event from the list
    /// </summary>
    internal static void RemoveWeakHandler(List<WeakReference> l, EventHandler handler)
    {
        if (l != null)
        {
            // This removes every entry matching the handler by delegate equality, and also any
            // dead entries it passes, walking backwards so indices stay valid.
            for (int n = l.Count - 1; n >= 0; n--)
            {
                WeakReference wr = l[n];
                EventHandler target = wr.Target as EventHandler;
                if (target == null || target == handler)
                {
                    l.RemoveAt(n);
                }
            }
        }
    }
}
