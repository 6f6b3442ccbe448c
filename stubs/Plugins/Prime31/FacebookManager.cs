// Stand-in for Prime31's Facebook plug-in manager: its events exist, but no Facebook session opens here, so none is ever raised.
using System;
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
	public static event Action sessionOpenedEvent;
	public static event Action<string> loginFailedEvent;
	public static event Action reauthorizationSucceededEvent;
	public static event Action<string> reauthorizationFailedEvent;
}
