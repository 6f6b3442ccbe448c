/*
 * Holds shared constants, the weapon and gauge name tables, and leaderboard identifiers chosen
 * during type initialization from the FreemiumVersion application setting. It also caches the
 * camera found by the GUICamera tag and offers a helper that toggles rendering throughout an
 * object hierarchy.
 */
using UnityEngine;

internal static class Common
{
	public const string FreeTeethProductID = "777";

	/// <summary>
	/// Each constant's value equals its name; FreemiumVersion is passed to
	/// ApplicationSettings.BoolWithKey below.
	/// </summary>
	public const string IAPIsDisabled = "IAPIsDisabled";

	public const string StoreDebugMode = "StoreDebugMode";

	public const string MobclixIsDisabled = "MobclixIsDisabled";

	public const string ChartboostIsDisabled = "ChartboostIsDisabled";

	public const string FacebookIsDisabled = "FacebookIsDisabled";

	public const string GoldTeethDisabled = "GoldTeethDisabled";

	public const string PromoEnabled = "PromoEnabled";

	public const string RateMeIsDisabled = "RateMeIsDisabled";

	public const string TapjoyIsDisabled = "TapjoyIsDisabled";

	public const string AnalyticsIsDisabled = "AnalyticsIsDisabled";

	public const string AlwaysClearGame = "AlwaysClearGame";

	public const string UnlockAllLevels = "UnlockAllLevels";

	public const string StartingVaccineDisabled = "StartingVaccineDisabled";

	public const string UnlockAllWeapons = "UnlockAllWeapons";

	public const string ScoresAndLeaderboardsDisabled = "ScoresAndLeaderboardsDisabled";

	public const string FreemiumVersion = "FreemiumVersion";

	public const string UseW3i = "UseW3i";

	public const string UsePropeller = "UsePropeller";

	public const string DebugEnabled = "Debug";

	public const string SessionsEnabled = "Sessions";

	public static string[] LEADERBOARD_CHAPTER;

	public static string LEADERBOARD_SURVIVAL;

	public static string[] WEAPON_NAMES;

	public static string[] Gauge_Names;

	private static GameObject s_GUICameraObj;

	private static Camera s_GUICamera;

	public static bool OnGCButtonResume;

	static Common()
	{
		Common.LEADERBOARD_CHAPTER = new string[0];
		Common.LEADERBOARD_SURVIVAL = string.Empty;
		Common.WEAPON_NAMES = new string[]
		{
			"ButcherKnife",
			"Machete",
			"Axe",
			"Claymore",
			"Katana",
			"Chainsaw",
			"Shotgun",
			"MachineGun",
			"Flamethrower"
		};
		Common.Gauge_Names = new string[]
		{
			"Blade_Boomerang",
			"MolotovCocktail",
			"Tank",
			"Helicopter",
			"CyberShark"
		};
		Common.s_GUICameraObj = null;
		Common.s_GUICamera = null;
		Common.OnGCButtonResume = false;
		// Selects one of two leaderboard identifier sets once, when the class is first used; a
		// later change to the setting has no effect.
		if (ApplicationSettings.Instance.BoolWithKey("FreemiumVersion"))
		{
			Common.LEADERBOARD_CHAPTER = new string[]
			{
				"SDL1F",
				"SNL1F",
				"CDL1F",
				"CNL1F"
			};
			Common.LEADERBOARD_SURVIVAL = "survivalF";
		}
		else
		{
			Common.LEADERBOARD_CHAPTER = new string[]
			{
				"SDL1",
				"SNL1",
				"CDL1",
				"CNL1"
			};
			Common.LEADERBOARD_SURVIVAL = "survival";
		}
	}

	public static GameObject GUICameraObj()
	{
		if (Common.s_GUICameraObj == null)
		{
			Common.GUICamera();
		}
		return Common.s_GUICameraObj;
	}

	/// <summary>
	/// Looks up the tagged object only while no camera is cached, so a missing object is retried on
	/// each call, and a destroyed camera, which Unity compares equal to null, triggers a fresh
	/// lookup.
	/// </summary>
	public static Camera GUICamera()
	{
		if (Common.s_GUICamera == null)
		{
			Common.s_GUICameraObj = GameObject.FindWithTag("GUICamera");
			if (Common.s_GUICameraObj != null)
			{
				Common.s_GUICamera = Common.s_GUICameraObj.GetComponent<Camera>();
			}
		}
		return Common.s_GUICamera;
	}

	/// <summary>
	/// Sets enabled on this object's renderer, if any, then recurses depth-first through every
	/// child transform.
	/// </summary>
	public static void SetRendererEnabledRecursively(GameObject go, bool enabled)
	{
		if (go == null)
		{
			return;
		}
		if (go.renderer != null)
		{
			go.renderer.enabled = enabled;
		}
		foreach (Transform transform in go.transform)
		{
			Common.SetRendererEnabledRecursively(transform.gameObject, enabled);
		}
	}
}
