// Stands in for RalteNex.Notifications.NotificationManager, the RalteNex plugin for local and
// push notifications. Nothing is registered; it prints what it would do.
using UnityEngine;

namespace RalteNex.Notifications
{
	public enum NotificationType
	{
		Android
	}

	public class NotificationManager : GlobalSingletonBehaviour<NotificationManager>
	{
		public void Register(NotificationType type, bool value)
		{
			Debug.Log("Notifications: would " + (value ? "register for " : "unregister from ") + type + " notifications");
		}
	}
}
