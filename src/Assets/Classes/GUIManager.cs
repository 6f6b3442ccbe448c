/*
 * A static event hub for the GUI. Screens subscribe to the static events, and other code raises
 * them through the matching lowercase methods. Each of those methods does nothing when no handler
 * is attached, and some log the value first. Because the events are static, they keep every
 * subscriber referenced until it unsubscribes, which is why ChapterSelectScreen removes its
 * handlers in OnDisable.
 */
using UnityEngine;

public class GUIEventManager {
	
	public delegate void NullTypeHandler();
	public delegate void IntTypeHandler(int i);
	public delegate void FloatTypeHandler(float f);
	public delegate void Vector2TypeHandler(Vector2 v);
	public delegate void BoolTypeHandler(bool confirmed);
	public delegate void BoolStringTypeHandler(bool success, string error);
	
	public static event NullTypeHandler FinishedLevelSplashText;
	public static event IntTypeHandler LevelSelected;
	public static event IntTypeHandler ChapterSelected;
	public static event IntTypeHandler MultiplayerSelected;
	public static event IntTypeHandler ChapterButtonHit;
	/// <summary>
	/// ChapterSelectScreen raises this with a value proportional to how far the chapter row moved.
	/// </summary>
	public static event FloatTypeHandler ScrollSpeedModifierUpdate;
	public static event NullTypeHandler StopScroll;
	/// <summary>
	/// ChapterSelectScreen steps the selection left or right based on the sign of x.
	/// </summary>
	public static event Vector2TypeHandler Swipe;
	public static event BoolTypeHandler Confirmation;
	public static event BoolStringTypeHandler CurrencyPurchaseResponse;
	public static event NullTypeHandler BackButtonPressed;
	
	public static void levelSelected(int level) {
		// The log is written even when no handler is attached.
		Debug.Log("Level " + level + " Selected.");
		if (LevelSelected != null) {
			LevelSelected(level);
		}
	}
	
	public static void scrollSpeedModifierUpdate(float scrollSpeedModifier) {
		if (ScrollSpeedModifierUpdate != null) {
			ScrollSpeedModifierUpdate(scrollSpeedModifier);
		}
	}
	
	public static void stopScroll() {
		if (StopScroll!= null) {
			StopScroll();
		}
	}
	
	public static void swipe(Vector2 swipeVelocity) {
		if (Swipe != null) {
			Swipe(swipeVelocity);
		}
	}
	
	public static void chapterSelected(int selectedChapter) {
		Debug.Log("Chapter Selected: " + selectedChapter);
		if (ChapterSelected != null) {
			ChapterSelected(selectedChapter);
		}
	}
	
	public static void multiplayerSelected(int chapter) 
	{
		Debug.Log("Multiplayer Selected: " + chapter);
		if (MultiplayerSelected != null) 
	     {
			MultiplayerSelected(chapter);
		}
	}
	
	/// <summary>
	/// ChapterSelectScreen ignores these hits during a drag.
	/// </summary>
	public static void chapterButtonHit(int chapter) {
		if (ChapterButtonHit != null) {
			ChapterButtonHit(chapter);
		}
	}
	
	public static void finishedLevelSplashText() {
		if (FinishedLevelSplashText != null) {
			FinishedLevelSplashText();
		}
	}
	
	public static void currencyPurchaseResponse(bool success, string error) {
		// The error string is passed to handlers as given, even when success is true.
		Debug.Log("Currency Purchase Response: " + success + " | error: " + error);
		if (CurrencyPurchaseResponse != null) {
			CurrencyPurchaseResponse(success,error);
		}
	}
	
	public static void confirmation(bool confirmed) {
		Debug.Log("Confirmation: " + confirmed);
		if (Confirmation != null) {
			Confirmation(confirmed);
		}
	}
	
	/// <summary>
	/// ChapterSelectScreen uses this to open its quit confirmation.
	/// </summary>
	public static void backButtonPressed() {
		Debug.Log("Back Button Pressed.");
		if (BackButtonPressed != null) {
			BackButtonPressed();
		}
	}
}
