using System;
using System.Diagnostics;
using System.Threading;

internal static class Enumerators
{
	/// <summary>
	/// Yields seven ints, then stops; two of them depend on Seed, which is copied from InitialSeed
	/// when the state is created.
	/// </summary>
	internal sealed class SequenceIterator : IValueFactory<int>, ITypedState<int>, IStartable, IStateHandler, IInstanceSource
    {
        private int currentValue;

        private int state;

        private int initialThreadId;

        public int Seed;

        public int InitialSeed;

		[DebuggerHidden]
		public SequenceIterator(int state)
		{
			this.state = state;
			initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		[DebuggerHidden]
		ITypedState<int> IValueFactory<int>.CreateState()
		{
			SequenceIterator iterator;
			// This instance is reused only on its creating thread and only while unstarted (-2);
			// any other call gets a fresh instance starting at 0.
			if (Thread.CurrentThread.ManagedThreadId == initialThreadId && state == -2)
			{
				state = 0;
				iterator = this;
			}
			else
			{
				iterator = new SequenceIterator(0);
			}
			iterator.Seed = InitialSeed;
			return iterator;
		}

		[DebuggerHidden]
		IStateHandler IInstanceSource.CreateState()
		{
			return ((IValueFactory<int>)this).CreateState();
		}

		bool IStateHandler.IsReady()
		{
			switch (state)
			{
			case 0:
				// State is set to -1 while a step runs, then advanced, so each value is produced
				// once per pass.
				state = -1;
				currentValue = 814478780;
				state = 1;
				return true;
			case 1:
				state = -1;
				currentValue = -459071047;
				state = 2;
				return true;
			case 2:
				state = -1;
				// XOR with Seed makes this value depend on the seed; a zero seed leaves the
				// constant unchanged.
				currentValue = Seed ^ -2058062137;
				state = 3;
				return true;
			case 3:
				state = -1;
				currentValue = 1883153066;
				state = 4;
				return true;
			case 4:
				state = -1;
				currentValue = Seed ^ -1108394988;
				state = 5;
				return true;
			case 5:
				state = -1;
				currentValue = 1894142525;
				state = 6;
				return true;
			case 6:
				state = -1;
				currentValue = 1730882491;
				state = 7;
				return true;
			// After the seventh value every call returns false; there is no restart.
			case 7:
				state = -1;
				break;
			}
			return false;
		}

		[DebuggerHidden]
		int ITypedState<int>.GetValue()
		{
			return currentValue;
		}

		[DebuggerHidden]
		void IStateHandler.Reset()
		{
			// Rewinding is unsupported; call CreateState again for a new pass.
			throw new NotSupportedException();
		}

		void IStartable.Initialize()
		{
		}

		[DebuggerHidden]
		object IStateHandler.GetValue()
		{
			return currentValue;
		}
	}
}
