/*
 * Drives a column of four consumable buttons on the HUD, each tied to an inventory item by a name
 * string. Every frame, Update matches each button's visibility to the inventory quantity, advances
 * any running cooldown and restacks the buttons of held items. The nested ConsumableButton keeps a
 * cooldown timer and draws it through the refresh sprite's _Cutoff shader value. While any
 * button's timer runs, the other idle buttons are held hidden. The Used methods spend one item and
 * refresh its count, and Reset rebuilds every button from the inventory and cancels its timer.
 */
using UnityEngine;
using System;

public class ConsumableButtonsGUI : MonoBehaviour
{
	/// <summary>
	/// Bundles a button with its quantity label and cooldown overlay; the timer runs from 0 up to
	/// timeLength and counts as idle whenever the two are equal.
	/// </summary>
	[System.Serializable]
	public class ConsumableButton
	{
		public tk2dButton button;
		public tk2dTextMesh quantityText;
		public tk2dSprite refreshTimerSprite;
		
		float timer = 0.0f;
		float timeLength = 0.0f;
		
		
		/// <summary>
		/// Starting a cooldown resets timer to 0. A time of 0 or less leaves timer equal to
		/// timeLength, so no cooldown runs and the overlay is left untouched. Otherwise the overlay
		/// is shown, but only while buttons are enabled, with _Cutoff at 0.
		/// </summary>
		public void SetupTimer(float time, bool enableButtons)
		{
			timer = 0.0f;
			timeLength = time;
			
			if (timer >= timeLength)
			{
				timer = timeLength;
				return;
			}
			
			if (refreshTimerSprite != null)
			{
				refreshTimerSprite.gameObject.SetActiveRecursively(true && enableButtons);
				refreshTimerSprite.renderer.material.SetFloat("_Cutoff", 0.0f);
			}
		}
		
		public bool TimerUpdating()
		{
			return timer != timeLength;
		}
		
		public void UpdateTimeDelta(float deltaTime)
		{
			UpdateTimeCurrent(timer + deltaTime);
		}
		
		/// <summary>
		/// Takes an absolute elapsed time. _Cutoff is the elapsed fraction, so 2.5 of 10 seconds
		/// gives 0.25. Once the fraction clamps to 1, timer snaps to timeLength, which turns
		/// TimerUpdating false, and the overlay is hidden. A timeLength of 0 yields a cutoff of 0.
		/// </summary>
		public void UpdateTimeCurrent(float time)
		{
			timer = time;
			
			float cutOff = Mathf.Clamp01(timeLength == 0f ? 0.0f : timer / timeLength);
			
			if (cutOff == 1.0f)
			{
				timer = timeLength;
				if (refreshTimerSprite != null)
					refreshTimerSprite.gameObject.SetActiveRecursively(false);
				return;
			}
			
			if (refreshTimerSprite != null)
				refreshTimerSprite.renderer.material.SetFloat("_Cutoff", cutOff);
		}
	}
	
	const string GaugeBoostStr = "Gauge_Boost";
	const string HealthPackStr = "Health_Pack";
	const string SecondaryAmmoStr = "Secondary_Ammo";
	const string SlowMotionStr = "Slow_Motion";
	
	public ConsumableButton secondaryWeaponButton = null;
	public ConsumableButton slowMoButton = null;
	public ConsumableButton fillGaugeButton = null;
	public ConsumableButton healthPackButton = null;
	
	/// <summary>
	/// Stacking order for UpdatePositions: the first held item sits at the anchor and each later
	/// one goes above it.
	/// </summary>
	string[] orderOfIcons = { GaugeBoostStr, HealthPackStr, SecondaryAmmoStr, SlowMotionStr };
	
	/// <summary>
	/// Cleared by EnableButtons; ResetButton and UpdateButton AND every activation they make with
	/// it.
	/// </summary>
	bool enableButtons = true;
	
	/// <summary>
	/// Disabling hides all four buttons at once. Enabling only sets the flag, and the next Update
	/// then shows the buttons whose items are held.
	/// </summary>
	public void EnableButtons(bool enabled)
	{
		enableButtons = enabled;
		
		if (!enableButtons)
		{
			if (secondaryWeaponButton.button.gameObject.active != enabled)
				secondaryWeaponButton.button.gameObject.SetActiveRecursively(enableButtons);
			if (slowMoButton.button.gameObject.active != enabled)
				slowMoButton.button.gameObject.SetActiveRecursively(enableButtons);
			if (fillGaugeButton.button.gameObject.active != enabled)
				fillGaugeButton.button.gameObject.SetActiveRecursively(enableButtons);
			if (healthPackButton.button.gameObject.active != enabled)
				healthPackButton.button.gameObject.SetActiveRecursively(enableButtons);
		}
	}
	
	/// <summary>
	/// Cancels timers and re-reads quantities for all four buttons, then swaps the secondary
	/// button's icon to the current secondary weapon's icon, if there is a secondary weapon.
	/// </summary>
	public void Reset()
	{
		ResetButton(fillGaugeButton, GaugeBoostStr);
		ResetButton(secondaryWeaponButton, SecondaryAmmoStr);
		ResetButton(healthPackButton, HealthPackStr);
		ResetButton(slowMoButton, SlowMotionStr);
		
		// set the correct icon for the secondary weapon button
		Weapon secondaryWeapon = Armory.Instance.GetSecondaryWeapon();
		if (secondaryWeapon != null)
		{
			SetButtonSprite(secondaryWeaponButton, secondaryWeapon.ConsumableIconName);
		}
	}
	
	/// <summary>
	/// SetupTimer(0) cancels any cooldown but returns before it touches the overlay, so the overlay
	/// is hidden here explicitly. Without an Inventory the button counts as empty and stays hidden.
	/// The label is capped at two digits, so a quantity of 150 shows as 99.
	/// </summary>
	void ResetButton(ConsumableButton button, string consumableName)
	{
		if (button == null)
			return;
		
		Inventory inventoryInstance = Inventory.Instance;
		
		bool hasIt = false;
		int quantity = 0;
		
		if (inventoryInstance != null)
		{
			quantity = inventoryInstance.GetConsumableQuantity(consumableName, false, false);
			hasIt = quantity > 0;
		}
		
		button.SetupTimer(0.0f, enableButtons);
		
		button.button.gameObject.SetActiveRecursively(hasIt && enableButtons);
		
		if ( hasIt )
		{
			if (button.refreshTimerSprite != null)
			{
				button.refreshTimerSprite.gameObject.SetActiveRecursively(false);
			}
			if (button.quantityText != null)
			{
				button.quantityText.text = Mathf.Clamp(quantity, 0, 99).ToString();
				button.quantityText.Commit();
			}
		}
	}
	
	/// <summary>
	/// All three button states get the same sprite name so a press doesn't switch the icon back;
	/// UpdateSpriteIds runs after the names are set so the button resolves them.
	/// </summary>
	void SetButtonSprite(ConsumableButton button, string spriteName)
	{
		if (button == null || button.button == null || String.IsNullOrEmpty(spriteName) == true)
			return;
		
		tk2dSprite buttonSprite = button.button.GetComponent<tk2dSprite>();
		if (buttonSprite == null)
			return;
		
		// change the current sprite frame id
		buttonSprite.spriteId = buttonSprite.GetSpriteIdByName(spriteName);
		
		// change the button sprite IDs
		button.button.buttonUpSprite = spriteName;
		button.button.buttonDownSprite = spriteName;
		button.button.buttonPressedSprite = spriteName;
		button.button.UpdateSpriteIds();
	}
	
	void Update()
	{
		UpdateButton(fillGaugeButton, GaugeBoostStr);
		UpdateButton(secondaryWeaponButton, SecondaryAmmoStr);
		UpdateButton(healthPackButton, HealthPackStr);
		UpdateButton(slowMoButton, SlowMotionStr);
		
		UpdatePositions();
	}
	
	/// <summary>
	/// Shows the matching button and starts its cooldown without spending any inventory. The case
	/// labels repeat the SecondaryAmmoStr and SlowMotionStr values, and any other name is ignored.
	/// </summary>
	public void ConsumableTargetCutAndUsed(Target.ConsumableData data)
	{
		switch (data.name)
		{
		case "Secondary_Ammo":
			Weapon secondaryWeapon = Armory.Instance.GetSecondaryWeapon();
			if ( secondaryWeapon )
			{
				if ( !secondaryWeaponButton.button.gameObject.active )
				{
					secondaryWeaponButton.button.gameObject.SetActiveRecursively(true );
				}
				secondaryWeaponButton.SetupTimer( secondaryWeapon.weaponAmmoTimeLength, enableButtons);
			}
			break;
		case "Slow_Motion":
			if ( !slowMoButton.button.gameObject.active )
			{
				slowMoButton.button.gameObject.SetActiveRecursively(true );
			}
			slowMoButton.SetupTimer(Inventory.SlowMoLength, enableButtons);
			break;
		}
	}
	
	/// <summary>
	/// UpdateButton uses this to hold the other buttons hidden while one is cooling down.
	/// </summary>
	public bool TimerUpdating()
	{
		if (secondaryWeaponButton.TimerUpdating())
			return true;
		if (slowMoButton.TimerUpdating())
			return true;
		if (fillGaugeButton.TimerUpdating())
			return true;
		if (healthPackButton.TimerUpdating())
			return true;
		return false;
	}
	
	/// <summary>
	/// Refused while this button's cooldown runs or when the inventory has none to spend. After one
	/// is spent, the label refreshes and the weapon's ammo duration starts the cooldown.
	/// </summary>
	void UsedAmmo()
	{
		Inventory inventoryInstance = Inventory.Instance;
		if (inventoryInstance == null)
			return;
		
		if (secondaryWeaponButton.TimerUpdating())
			return;
		
		if (!inventoryInstance.UseConsumable(SecondaryAmmoStr, 1, false, false))
			return;
		
		UpdateButtonText(secondaryWeaponButton, SecondaryAmmoStr);
		
		Weapon secondaryWeapon = Armory.Instance.GetSecondaryWeapon();
		if ( secondaryWeapon )
		{
			secondaryWeaponButton.SetupTimer( secondaryWeapon.weaponAmmoTimeLength, enableButtons);
		}
	}
	
	/// <summary>
	/// Health packs and gauge boosts spend one item and start no cooldown.
	/// </summary>
	void UsedHealth()
	{
		Inventory inventoryInstance = Inventory.Instance;
		if (inventoryInstance == null)
			return;
		
		if (healthPackButton.TimerUpdating())
			return;
		
		if (!inventoryInstance.UseConsumable(HealthPackStr, 1, false, false))
			return;
		
		UpdateButtonText(healthPackButton, HealthPackStr);
	}
	
	/// <summary>
	/// Same gate as UsedAmmo, with Inventory.SlowMoLength as the cooldown.
	/// </summary>
	void UsedSlowMo()
	{
		Inventory inventoryInstance = Inventory.Instance;
		if (inventoryInstance == null)
			return;
		
		if (slowMoButton.TimerUpdating())
			return;
		
		if (!inventoryInstance.UseConsumable(SlowMotionStr, 1, false, false))
			return;
		
		UpdateButtonText(slowMoButton, SlowMotionStr);
		
		slowMoButton.SetupTimer(Inventory.SlowMoLength, enableButtons);
	}
	
	void UsedFillGauge()
	{
		Inventory inventoryInstance = Inventory.Instance;
		if (inventoryInstance == null)
			return;
		
		if (fillGaugeButton.TimerUpdating())
			return;
		
		if (!inventoryInstance.UseConsumable(GaugeBoostStr, 1, false, false))
			return;
		
		UpdateButtonText(fillGaugeButton, GaugeBoostStr);
	}
	
	/// <summary>
	/// An inactive label is left as it is; ResetButton rewrites it on the next reset.
	/// </summary>
	void UpdateButtonText(ConsumableButton button, string consumableName)
	{
		if (button == null || button.quantityText == null || !button.quantityText.gameObject.active)
			return;
		
		int quantity = 0;
		Inventory inventoryInstance = Inventory.Instance;
		if (inventoryInstance != null)
		{
			quantity = inventoryInstance.GetConsumableQuantity(consumableName, false, false);
		}
		
		button.quantityText.text = Mathf.Clamp(quantity, 0, 99).ToString();
		button.quantityText.Commit();
	}
	
	/// <summary>
	/// Each frame this either toggles visibility to match the inventory or, when the button stays
	/// visible with a running cooldown, advances that cooldown.
	/// </summary>
	void UpdateButton(ConsumableButton button, string consumableName)
	{
		if (button == null || String.IsNullOrEmpty(consumableName) == true)
			return;
		
		Inventory inventoryInstance = Inventory.Instance;
		if ( inventoryInstance == null)
			return;
		
		bool hasIt = inventoryInstance.GetConsumableQuantity(consumableName, false, false) > 0;
		
		// if the player doesn't have the tracked item in his inventory, turn off the button
		if (hasIt && !button.TimerUpdating() && TimerUpdating())
		{
			// dont update button if a button is operating on a timer already
			hasIt = false;
		}
		
		// Visibility changes only when it differs from the held state, and a button is never
		// hidden while its own cooldown runs. A button that is shown starts with its overlay
		// hidden.
		if (hasIt != button.button.gameObject.active && (hasIt || button.TimerUpdating() == false))
		{
			button.button.gameObject.SetActiveRecursively(hasIt && enableButtons);
			if (hasIt && button.refreshTimerSprite != null)
			{
				button.refreshTimerSprite.gameObject.SetActiveRecursively(false);
			}
		}
		else if (button.button.gameObject.active && button.TimerUpdating())
		{
			// Slow motion advances by Game's real delta time and freezes while the game is paused.
			// The secondary weapon instead mirrors the weapon's own ammo clock as an absolute
			// time. Other buttons get no advance here.
			if (button == slowMoButton && !Game.Instance.isPaused)
			{
				button.UpdateTimeDelta(Game.Instance.GetRealDeltaTime());
			}
			else if (button == secondaryWeaponButton)
			{
				Weapon secondaryWeapon = Armory.Instance.GetSecondaryWeapon();
				if (secondaryWeapon != null)
				{
					button.UpdateTimeCurrent(secondaryWeapon.WeaponAmmoCurrentTime);
				}
			}
		}
	}
	
	/// <summary>
	/// Stacks the buttons of held items upward from this object's position. Example with heights 40
	/// then 60: the first button sits at the anchor and the cursor rises 20. The second first adds
	/// 30, sits at +50, and the cursor moves to +80. The pre-offset is skipped only at index 0, and
	/// spacer stays 0.
	/// </summary>
	void UpdatePositions()
	{
		int size = orderOfIcons.Length;
		
		tk2dButton button = null;
		bool hasIt = false;
		
		float spacer = 0.0f;
		
		Vector3 startPos = transform.position;
		
		Inventory inventoryInstance = Inventory.Instance;
		
		for (int i = 0; i < size; ++i)
		{
			button = null;
			hasIt = inventoryInstance != null && inventoryInstance.GetConsumableQuantity( orderOfIcons[i], false, false) > 0;
			
			switch (orderOfIcons[i])
			{
			case GaugeBoostStr:
				button = fillGaugeButton.button;
				break;
			case HealthPackStr:
				button = healthPackButton.button;
				break;
			case SlowMotionStr:
				button = slowMoButton.button;
				break;
			case SecondaryAmmoStr:
				button = secondaryWeaponButton.button;
				break;
			}
			
			if (button != null && hasIt)
			{
				tk2dSprite buttonSprite = button.GetComponent<tk2dSprite>();
				
				if (buttonSprite != null)
				{
					if (i != 0)
					{
						startPos += new Vector3(0.0f, buttonSprite.GetBounds().size.y * 0.5f, 0.0f);
					}
					
					button.transform.position = startPos;
					
					startPos += new Vector3(0.0f, buttonSprite.GetBounds().size.y * 0.5f + spacer, 0.0f);
				}
			}
		}
	}
}
