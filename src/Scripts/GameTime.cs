/*
 * Wraps UnityEngine.Time in static properties so that changes to the time scale and the fixed
 * physics step are also broadcast through optional delegates. Each of the three delta-time getters
 * returns Unity's frame delta time, and the constants name the game, physics and animation clocks
 * plus their count.
 */
using UnityEngine;

public static class GameTime
{
	public const int TimeType_Game = 0;
	public const int TimeType_Physics = 1;
	public const int TimeType_Animation = 2;
	public const int TimeType_Total = 3;
	
	public delegate void TimeModifierChangeDelegate(float val);
	
	public static TimeModifierChangeDelegate TimeScaleDelegate = null;
	public static TimeModifierChangeDelegate FixedDeltaTimeDelegate;

	public static void InitGameTimes()
	{
	}
	
	public static float timeScale
	{
		get
		{
			return Time.timeScale;
		}
		set
		{
			// Unity's value is set before the delegate runs, so listeners that read timeScale see
			// the new value.
			Time.timeScale = value;
			if (GameTime.TimeScaleDelegate != null)
			{
				GameTime.TimeScaleDelegate(value);
			}			
		}
	}
	
	public static float fixedDeltaTime
	{
		get
		{
			return Time.fixedDeltaTime;
		}
		set
		{
			Time.fixedDeltaTime = value;
			if (GameTime.FixedDeltaTimeDelegate != null)
			{
				GameTime.FixedDeltaTimeDelegate(value);
			}			
		}
	}	
	
	/// <summary>
	/// Gets the delta time.
	/// </summary>
	public static float deltaTime
	{
		get
		{
			return Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Gets the physics delta time.
	/// </summary>
	public static float physicsDeltaTime
	{
		get
		{
			return Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Gets the animation delta time.
	/// </summary>
	public static float animationDeltaTime
	{
		get
		{
			return Time.deltaTime;
		}
	}
	
	public static void ModifyDeltaTimeSpeed(float time)
	{
		ModifyDeltaTimeSpeed(time, TimeType_Game);
	}
	
    public static void ModifyDeltaTimeSpeed(float time, int time_type)
    {
    }

	public static void UpdateTimes()
	{
	}
}
