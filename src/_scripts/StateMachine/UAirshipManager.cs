using UnityEngine;

// Urban Airship push notifications.  There is no push service on this platform.
public class UAirshipManager
{
	public void SetupUAirship(bool production)
	{
		Debug.Log("UAirship: push notifications not available (" + (production ? "production" : "development") + ")");
	}
}
