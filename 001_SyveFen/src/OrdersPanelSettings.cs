/*
 * Holds orders panel layout settings and notifies listeners through INotifyPropertyChanged when
 * the buttons panel height is set. Setting ShowOrdersPanel raises no notification.
 */
using System;
using System.ComponentModel;
using System.Threading;

public sealed class OrdersPanelSettings : INotifyPropertyChanged
{
	private int buttonsPanelHeight = 25;
	private PropertyChangedEventHandler propertyChanged;

	private bool showOrdersPanel;

	public bool ShowOrdersPanel
	{
		get
		{
			return showOrdersPanel;
		}
		set
		{
			showOrdersPanel = value;
		}
	}

	public int ButtonsPanelHeight
	{
		get
		{
			return buttonsPanelHeight;
		}
		set
		{
			buttonsPanelHeight = value;
			// This is raised on every set, even when the value does not change.
			OnPropertyChanged(ResourceStrings.LookupString(-1879494531));
		}
	}

	public event PropertyChangedEventHandler PropertyChanged
	{
		add
		{
			PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
			PropertyChangedEventHandler propertyChangedEventHandler2;
			// Subscribing is lock-free: the new delegate is combined from a snapshot and stored
			// only if the field still holds that snapshot. Otherwise the loop retries with the
			// value another thread wrote.
			do
			{
				propertyChangedEventHandler2 = propertyChangedEventHandler;
				PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
				propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChanged, value2, propertyChangedEventHandler2);
			}
			while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
		}
		remove
		{
			PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
			PropertyChangedEventHandler propertyChangedEventHandler2;
			do
			{
				propertyChangedEventHandler2 = propertyChangedEventHandler;
				// Removal uses the same compare-exchange retry, so concurrent subscribe and
				// unsubscribe calls are not lost.
				PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
				propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChanged, value2, propertyChangedEventHandler2);
			}
			while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
		}
	}

	protected void OnPropertyChanged(string propertyName)
	{
		// The handler is copied to a local, so an unsubscribe on another thread between the null
		// check and the call cannot leave a null delegate to invoke.
		PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
		if (propertyChangedEventHandler != null)
		{
			propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
