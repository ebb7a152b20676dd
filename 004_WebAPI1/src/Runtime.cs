/*
 * Derives a 64-bit key once from this assembly's name, its optional public key token, RuntimeKey's
 * metadata token and a SeedSource value. The key is cached in a ProtectedValue, which holds it
 * only in mixed form. GetKey and both ProtectedValue accessors first check that their calling
 * assembly and the frame above them belong to this assembly. If that check fails they return a
 * fixed value or do nothing. The cache is shared under a lock on keyStore, and a stored zero means
 * the key has not been computed yet.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using OBVENO.Common;

internal static partial class RuntimeKey
{
	private static ProtectedValue keyStore = new ProtectedValue();

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static long GetKey()
	{
		if (Assembly.GetCallingAssembly() != typeof(RuntimeKey).Assembly || !IsTrustedCaller())
			return 0L;
		lock (keyStore)
		{
			long value = keyStore.Get();
			if (value == 0L)
			{
				Assembly asm = Assembly.GetExecutingAssembly();
				List<byte> bytes = new List<byte>();
				AssemblyName name;
				try
				{
					name = asm.GetName();
				}
				catch
				{
					name = new AssemblyName(asm.FullName);
				}
				byte[] publicKeyToken = name.GetPublicKeyToken();
				// An empty token is treated like a missing one, so such assemblies hash only the
				// name and the token and seed bytes.
				if (publicKeyToken != null && publicKeyToken.Length == 0)
					publicKeyToken = null;
				if (publicKeyToken != null)
					bytes.AddRange(publicKeyToken);
				bytes.AddRange(Encoding.Unicode.GetBytes(name.Name));
				int typeToken = GetMetadataToken(typeof(RuntimeKey));
				int seed = SeedSource.Compute();
				// The eight token and seed bytes are interleaved in this fixed order, and changing
				// it changes every derived key.
				bytes.Add((byte)(typeToken >> 24));
				bytes.Add((byte)(seed >> 8));
				bytes.Add((byte)(typeToken >> 16));
				bytes.Add((byte)(seed >> 24));
				bytes.Add((byte)(typeToken >> 8));
				bytes.Add((byte)seed);
				bytes.Add((byte)typeToken);
				bytes.Add((byte)(seed >> 16));
				int hashLength = bytes.Count;
				ulong hash = 0L;
				// Each byte is folded into the hash by an add, a shift-add and a shift-xor, then
				// zeroed in the list. The three steps after the loop finish the mix.
				for (int i = 0; i != hashLength; ++i)
				{
					hash += bytes[i];
					hash += (hash << 20);
					hash ^= (hash >> 12);
					bytes[i] = 0;
				}
				hash += (hash << 6);
				hash ^= (hash >> 22);
				hash += (hash << 30);
				value = (long)hash;
				value ^= -2044256840918046220L;
				keyStore.Set(value);
			}
			return value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller()
	{
		if (!IsCalledFromOwnAssembly())
			return false;
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsCalledFromOwnAssembly()
	{
		StackTrace trace = new StackTrace();
		// Frame 0 is this method, 1 is IsTrustedCaller and 2 is GetKey, Get or Set, so 3 is their
		// caller. NoInlining on each of them keeps that count fixed.
		StackFrame frame = trace.GetFrame(3);
		MethodBase method = frame == null ? null : frame.GetMethod();
		Type type = method == null ? null : method.DeclaringType;
		if (type == typeof(RuntimeMethodHandle))
			return false;
		if (type == null)
			return false;
		if (type.Assembly != typeof(RuntimeKey).Assembly)
			return false;
		return true;
	}

	private static int GetMetadataToken(Type type)
	{
		Type t = type;
		int token = t.MetadataToken;
		return token;
	}

	private sealed class SeedPartA
	{
	}

	private sealed class SeedPartB
	{
	}

	private sealed class ProtectedValue
	{
		private int low;
		private int high;

		internal ProtectedValue()
		{
			// A fresh keyStore starts from zero, which GetKey reads as "not yet computed".
			Set(0L);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long Get()
		{
			if (Assembly.GetCallingAssembly() != typeof(ProtectedValue).Assembly)
				return 2918384L;
			if (!IsTrustedCaller())
				return 2918384L;
			int[] key = new int[4] { 0, 0, 0, 0 };
			int y = low;
			int z = high;
			int sum = -957401312;
			int delta = -1640531527;
			// Runs Set's 32 rounds backwards, subtracting where Set adds and stepping sum down, so
			// it returns the long last passed to Set.
			for (int i = 0; i != 32; ++i)
			{
				z -= (((y << 4) ^ (y >> 5)) + y) ^ (sum + key[(sum >> 11) & 3]);
				sum -= delta;
				y -= (((z << 4) ^ (z >> 5)) + z) ^ (sum + key[sum & 3]);
			}
			for (int i = 0; i != 4; ++i)
				key[i] = 0;
			ulong result = (((ulong)z) << 32);
			result |= (uint)y;
			return (long)result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void Set(long value)
		{
			if (Assembly.GetCallingAssembly() != typeof(ProtectedValue).Assembly)
				return;
			if (!IsTrustedCaller())
				return;
			int[] key = new int[4] { 0, 0, 0, 0 };
			int x, y;
			int sum = -1640531527;
			x = (int)value;
			y = (int)(value >> 32);
			int z = 0;
			// The long is split into its low and high ints, which pass through 32 add-shift-xor
			// rounds before landing in low and high.
			for (int i = 0; i != 32; ++i)
			{
				x += (((y << 4) ^ (y >> 5)) + y) ^ (z + key[z & 3]);
				z += sum;
				y += (((x << 4) ^ (x >> 5)) + x) ^ (z + key[(z >> 11) & 3]);
			}
			for (int i = 0; i != 4; ++i)
				key[i] = 0;
			low = x;
			high = y;
		}
	}

	private static class Mixer
	{
		internal static int XorSum(int left, int right)
		{
			int a = left;
			int result = a ^ (right + 2085932809);
			return result;
		}

		internal static int XorDifference(int left, int right)
		{
			int b = left;
			int num = b - 1231583685;
			int result = num ^ (right - 1847884416);
			return result;
		}

		internal static int XorCross(int left, int right)
		{
			int b = left;
			int num = right - 229041195;
			int result = b ^ (num ^ (left - right));
			return result;
		}
	}

	private sealed partial class SeedSource
	{
	}

	private sealed class SeedPartC
	{
	}

	private sealed class SeedPartD
	{
	}

	private sealed class SeedPartE
	{
	}
}
