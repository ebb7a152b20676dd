/*
 * Holds four values of independent types and raises PropertyChanged with the property's name on
 * every assignment, so a bound view can follow each slot. The constructor assigns through the same
 * setters, but no handler can be attached yet, so nothing is raised then. Subscribing and
 * unsubscribing use a compare-and-swap loop, so concurrent calls do not lose each other's
 * handlers. Raising takes one snapshot of the handler chain.
 */
namespace OBVENO.Types
{
	using System.ComponentModel;

	public class Pair<T1, T2, T3, T4> : INotifyPropertyChanged
	{
		private T1 item1;
		private T2 item2;
		private T3 item3;
		private T4 item4;

		private PropertyChangedEventHandler propertyChanged;

		public Pair(T1 item1, T2 item2, T3 item3, T4 item4)
		{
			// Going through the setters means each assignment calls OnPropertyChanged; the handler
			// field is still null here, so nothing is raised.
			this.Item1 = item1;
			this.Item2 = item2;
			this.Item3 = item3;
			this.Item4 = item4;
		}

		public T1 Item1
		{
			get
			{
				return this.item1;
			}

			set
			{
				this.item1 = value;
				OnPropertyChanged("Item1");
			}
		}

		public T2 Item2
		{
			get
			{
				return this.item2;
			}

			set
			{
				this.item2 = value;
				OnPropertyChanged("Item2");
			}
		}

		public T3 Item3
		{
			get
			{
				return this.item3;
			}

			set
			{
				this.item3 = value;
				OnPropertyChanged("Item3");
			}
		}

		public T4 Item4
		{
			get
			{
				return this.item4;
			}

			set
			{
				this.item4 = value;
				OnPropertyChanged("Item4");
			}
		}

		/// <summary>
		/// Each accessor builds a new chain from a snapshot and stores it only if the field still
		/// holds that snapshot. If another thread changed it first, CompareExchange returns the
		/// newer chain and the loop retries from it.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler current = this.propertyChanged;
				PropertyChangedEventHandler original;
				do
				{
					original = current;
					PropertyChangedEventHandler combined = original + value;
					current = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, combined, original);
				} while (current != original);
			}

			remove
			{
				PropertyChangedEventHandler current = this.propertyChanged;
				PropertyChangedEventHandler original;
				do
				{
					original = current;
					PropertyChangedEventHandler reduced = original - value;
					current = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, reduced, original);
				} while (current != original);
			}
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Reading the field once into a local means a concurrent remove between the null check
			// and the call cannot leave a null to invoke.
			PropertyChangedEventHandler handler = this.propertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
