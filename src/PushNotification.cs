using System;
using System.Collections.Generic;

/// <summary>
/// Schedules the game's reminders by id; showing them when due is the phone's part.
/// </summary>
public class PushNotification : ManagerBase<PushNotification> {
	public Dictionary<string, DateTime> Reminders = new Dictionary<string, DateTime>();

	/// <summary>
	/// Due seconds from now; the same id again replaces the earlier one.
	/// </summary>
	public void Push(string id, int seconds) {
		Reminders[id] = DateTime.Now.AddSeconds(seconds);
	}
}
