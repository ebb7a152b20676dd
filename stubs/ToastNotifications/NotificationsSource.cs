// Stand-in for ToastNotifications (not served): the notices source the trade copier fills and its window lists.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ToastNotifications
{

/// <summary>Kind of a pop-up notice of the trade copier.</summary>
public enum NotificationType
{
	Information,
	Success,
	Warning,
	Error
}

/// <summary>One notice: its text and time shown.</summary>
public sealed class NotificationMessage
{
	public string Message { get; set; }
	public DateTime Time { get; set; }
}

/// <summary>
/// The notices the copier's window shows; a notice older than NotificationLifeTime is dropped when the next one comes.
/// </summary>
public sealed class NotificationsSource : INotifyPropertyChanged
{
	private bool isOpen;

	public ObservableCollection<NotificationMessage> NotificationMessages { get; } = new ObservableCollection<NotificationMessage>();

	public TimeSpan NotificationLifeTime { get; set; } = TimeSpan.FromSeconds(5.0);

	public bool IsOpen
	{
		get { return isOpen; }
		set { isOpen = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOpen")); }
	}

	public event PropertyChangedEventHandler PropertyChanged;

	public void Show(string message, NotificationType type)
	{
		var now = DateTime.Now;
		foreach (var old in NotificationMessages.Where(m => now - m.Time > NotificationLifeTime).ToList())
			NotificationMessages.Remove(old);
		NotificationMessages.Add(new NotificationMessage { Message = message, Time = now });
		IsOpen = true;
	}
}
}
