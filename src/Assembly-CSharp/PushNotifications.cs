/*
 * Two static notification setup methods, both with empty bodies.
 */
using UnityEngine;

public static class PushNotifications {
	
	public static void InitPushNotifications() {
	}
	
	public static void RegisterLocalNotifications() {
	}
	
}
