using System;
using UnityEngine;

namespace MTools
{
	// Unix time in seconds that runs on from the last LoadCurrentTime with the app's own clock,
	// so changing the device clock while playing doesn't move it.
	public static class MTime
	{
		private static long sLoadedTimeStamp;
		private static float sLoadedRealTime;
		private static bool sLoaded = false;
		
		public static void LoadCurrentTime ()
		{
			sLoadedTimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			sLoadedRealTime = Time.realtimeSinceStartup;
			sLoaded = true;
		}
		
		public static long ConstantTimeStamp ()
		{
			if (!sLoaded) {
				LoadCurrentTime();
			}
			return sLoadedTimeStamp + (long)(Time.realtimeSinceStartup - sLoadedRealTime);
		}
	}
}
