/*
 * Shows the force gauge's charge and its bomb button. Init caches particle IDs, the effect
 * position and the button's rest position, and picks the icon of the first gauge reward. UpdateGUI
 * is then called with a target fraction and eases the displayed fill toward it through the _Cutoff
 * shader value. When the fill reaches exactly 1, the button is enabled with a level-up burst, a
 * looping active effect and the shaft shown; dropping below 1 disables it again. OnGUI draws an
 * optional debug menu that forces smart bombs.
 */
using UnityEngine;

public class GaugeGUI : MonoBehaviour
{
	public static bool EnableDebugGUI = false;
	
	public Vector3 GetGaugePFXPos()
	{
		return transform.position;
	}
	
	public Vector3 GetBombButtonPFXPos() { return transform.position; }

	public tk2dButton bombButton;
	public tk2dSprite gaugeIcon;
	public tk2dSprite bombButtonShaft;
	public tk2dSprite chargeGauge;

	public GameObject GaugeActivePFXObj
	{
		get
		{
			return gaugeActivePFXObj;
		}
	}

	/// <summary>
	/// Static, so it is created once and shared by all instances for as long as it exists.
	/// </summary>
	private static GameObject iconParent;

	private ParticleEffectID gaugeActivePFX;
	private ParticleEffectID gaugeLvlUpPFX;

	private GameObject gaugeActivePFXObj;

	private bool buttonReady;
	private float gaugePercent;

	private int DebugSmartbomIDX;
	public bool NewDebugMenu = true;
	string DebugSmartBombText = "|0|";
	
	Vector3 gaugePFXPos = Vector3.zero;
	Vector3 bombButtonStartPos = Vector3.zero;
	
	/// <summary>
	/// Fill change per second of real time.
	/// </summary>
	float gaugePercentAccel = 1.5f;

	public void Init(ForceGauge gauge)
	{
		// get particle effects for gauge active and gauge level up
		if (gaugeActivePFX == null)
		{
			gaugeActivePFX = new ParticleEffectID("gauge_active");
		}
		if (gaugeLvlUpPFX == null)
		{
			gaugeLvlUpPFX = new ParticleEffectID("gauge_level_up");
		}

		// Rotation is held at identity while the icon parent is created and parented, then
		// restored.
		Quaternion startRot = transform.rotation;
		transform.rotation = Quaternion.identity;

		// create a parent that will have a constant rotation

		if (iconParent == null)
		{
			iconParent = new GameObject("SmartBombIcons");
			iconParent.transform.parent = transform;
			iconParent.transform.position = transform.position;
		}

		transform.rotation = startRot;


		// setup each gauge node
		if (chargeGauge != null)
		{
			chargeGauge.gameObject.layer = gameObject.layer;
			chargeGauge.renderer.material.SetFloat("_Cutoff", 1);
		}
		
		// Effects render in main-camera space, so the gauge's UI-camera position is converted into
		// main-camera world space.
		gaugePFXPos = transform.position;
		gaugePFXPos = Game.Instance.ConvertCamWorldPntToCamWorldPnt(GUIManager.Instance.UICamera, gaugePFXPos, Camera.mainCamera);

		// Saved so that disabling can move the button back to its rest position.
		bombButtonStartPos = bombButton.transform.position;

		// EnableButton returns early when the state is unchanged, so marking the button ready
		// first forces the disable branch to run.
		buttonReady = true;
		EnableButton(false);

		ForceGauge.GaugeReward[] rewards = gauge.GetGaugeRewards();

		if (rewards.Length > 0)
		{
			// The factory object is borrowed only to read its icon name and is returned right
			// after.
			SmartBombEditorDataBase data = (SmartBombEditorDataBase)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombEditorData, rewards[0].smartBombName);
			
			if (data != null)
			{
				SwitchToSmartBombIcon(data.SmartBombIconName);
				GameFactory.Instance.ReturnObject(data, GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombEditorData, rewards[0].smartBombName);
			}
		}

		gaugePercent = 0f;
	}
	
	public void Reset()
	{
		gaugePercent = 0f;

		buttonReady = true;
		EnableButton(false);
		UpdateGUI(0.0f);
	}

	/// <summary>
	/// Effects and layout change only on a transition, so the burst plays once each time the gauge
	/// fills.
	/// </summary>
	private void EnableButton(bool enabled)
	{
		if (enabled == buttonReady)
			return;

		if (enabled)
		{
			// Play the lvl-up effect
			GameObject pfx = ParticleEffectFactoryInterface.Instance.InstantiatePfx(gaugeLvlUpPFX);
			
			if (pfx != null)
			{
				pfx.transform.position = gaugePFXPos;
				
				if (ParticleEffectFactoryInterface.ShouldDestroyParticles())
					Destroy(pfx.gameObject, 1f);
			}
			
			// Instantiate new gauge active if not found
			if (gaugeActivePFXObj == null)
			{
				gaugeActivePFXObj = ParticleEffectFactoryInterface.Instance.InstantiatePfx(gaugeActivePFX);
				if (gaugeActivePFXObj != null)
				{
					gaugeActivePFXObj.transform.position = gaugePFXPos;
				}
			}
			else // Otherwise find and reset it
			{
				ParticleInstance pFXInstance = gaugeActivePFXObj.GetComponent<ParticleInstance>();
				if (pFXInstance)
				{
					pFXInstance.Reset();
					gaugeActivePFXObj.transform.position = gaugePFXPos;
					pFXInstance.Play();
				}
			}
			
			if (bombButtonShaft != null)
			{
				bombButtonShaft.gameObject.SetActiveRecursively(true);
				
				Vector3 worldPos = bombButtonShaft.gameObject.transform.position;
				
				Bounds bounds = bombButtonShaft.GetBounds();
				worldPos -= bounds.extents;
				
				// Places the button 33.5% across and 88% up from the shaft's position minus its
				// extents. A 100x200 shaft at (0,0) puts it at (-16.5, 76).
				float x = worldPos.x + (bounds.size.x * .335f);
				float y = worldPos.y + (bounds.size.y * .88f);
				
				bombButton.transform.position = new Vector3(x, y, bombButton.transform.position.z);
			}
		}
		else
		{
			// Whether the active effect is destroyed or only stopped decides the next enable: a
			// destroyed object compares as null and is instantiated again, while a stopped one is
			// reset and replayed.
			if (gaugeActivePFXObj != null)
			{
				if (ParticleEffectFactoryInterface.ShouldDestroyParticles())
				{
					Destroy(gaugeActivePFXObj.gameObject);
				}
				else
				{
					ParticleInstance pFXInstance = gaugeActivePFXObj.GetComponent<ParticleInstance>();
					if (pFXInstance)
					{
						pFXInstance.Stop();
					}
				}
			}
			
			if (bombButtonShaft != null)
			{
				bombButtonShaft.gameObject.SetActiveRecursively(false);
				bombButton.transform.position = bombButtonStartPos;
			}
		}

		buttonReady = enabled;
	}

	private void SwitchToSmartBombIcon(string iconName)
	{
		if (gaugeIcon == null || string.IsNullOrEmpty(iconName) == true)
			return;
		
		gaugeIcon.spriteId = gaugeIcon.GetSpriteIdByName(iconName);
	}

	public void UpdateGUI(float percentToUseBomb)
	{
		// The input is clamped to 0 through 1 before it is compared.
		percentToUseBomb = Mathf.Clamp01(percentToUseBomb);

		if (gaugePercent != percentToUseBomb)
		{
			// if the gauge needs to be charged (not 1) then charge it
			// charging is an increase in the gauge percent so cut off will decrease
			if (percentToUseBomb > gaugePercent)
			{
				// Clamped to the target so the fill never overshoots and can reach exactly 1, the
				// value that enables the button. Example: at 0.2 aiming for 1 with a 0.1 s frame,
				// the fill rises by 0.15 to 0.35.
				gaugePercent = Mathf.Clamp(gaugePercent + (gaugePercentAccel * Game.Instance.GetRealDeltaTime()), 0, percentToUseBomb);
			}
			else // empty the gauge
			{
				gaugePercent = Mathf.Clamp(gaugePercent - (gaugePercentAccel * Game.Instance.GetRealDeltaTime()), percentToUseBomb, gaugePercent);
			}
		}

		if (chargeGauge != null)
		{
			// _Cutoff is the unfilled fraction.
			chargeGauge.renderer.material.SetFloat("_Cutoff", (1f - gaugePercent));
		}

		EnableButton(gaugePercent == 1f);
	}

	/// <summary>
	/// Debug menu, drawn only while EnableDebugGUI is set and a force gauge exists. Buttons are
	/// squares one twelfth of the screen height tall, starting a third of the way down the screen.
	/// </summary>
	private void OnGUI()
	{
		if (EnableDebugGUI == false)
			return;
		
		if (Game.Instance == null || Game.Instance.cutManager == null || Game.Instance.cutManager.forceGauge == null)
			return;

		Rect scrRect = new Rect(0, 0, Screen.width, Screen.height);
		
		float xInc = scrRect.width * 0.01f;
		float yInc = scrRect.height * 0.01f;
		float yButtonInc = scrRect.height / 12f;
		
		Rect buttonRect = new Rect(xInc, yButtonInc * 4f, yButtonInc, yButtonInc);
		
		ForceGauge gauge = Game.Instance.cutManager.forceGauge;
		ForceGauge.GaugeReward[] rewards = gauge.GetGaugeRewards();
		ForceGauge.GaugeReward reward = null;
		
		int rewardsCount = rewards.Length;
		
		if (NewDebugMenu)
		{
			// no powerups to stock, return
			if (rewardsCount == 0)
				return;

			bool updateText = false;
			
			if (GUI.Button(buttonRect, "/\\"))
			{
				DebugSmartbomIDX--;
				updateText = true;
			}
			
			buttonRect.y += buttonRect.height + yInc;
			
			if (GUI.Button(buttonRect, DebugSmartBombText))
			{
				gauge.ForceStartSlowMotionWithPowerLevel(DebugSmartbomIDX);
			}
			
			buttonRect.y += buttonRect.height + yInc;

			if (GUI.Button(buttonRect, "\\/"))
			{
				DebugSmartbomIDX++;
				updateText = true;
			}
			
			// The index wraps: with 3 rewards, stepping down from 2 gives 0 and stepping up from 0
			// gives 2. The new index also sets the gauge's reward index and the icon.
			if (updateText)
			{
				if (DebugSmartbomIDX >= rewardsCount)
				{
					DebugSmartbomIDX = 0;
				}
				else if (DebugSmartbomIDX < 0)
				{
					DebugSmartbomIDX = rewardsCount - 1;
				}
				
				DebugSmartBombText = "|" + DebugSmartbomIDX.ToString() + "|";
				
				reward = rewards[DebugSmartbomIDX];
				
				if (string.IsNullOrEmpty(reward.smartBombName))
					return;

				SmartBombEditorDataBase data = (SmartBombEditorDataBase)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombEditorData, reward.smartBombName);
				
				if (data != null)
				{
					SwitchToSmartBombIcon(data.SmartBombIconName);
					GameFactory.Instance.ReturnObject(data, GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombEditorData, reward.smartBombName);
				}

				gauge.gaugeRewardIndex = DebugSmartbomIDX;
			}
		}
		else // old system
		{
			// One button per distinct smart bomb name, labelled with the name's first two
			// characters and firing the index of that name's first occurrence.
			for (int i = 0; i < rewardsCount; ++i)
			{
				reward = rewards[i];
				if (reward == null)
					continue;

				// build a list of unique smart bombs.
				bool isUnique = true;

				for (int j = 0; j < i; ++j)
				{
					if (reward.smartBombName == rewards[j].smartBombName)
					{
						isUnique = false;
						break;
					}
				}

				// this was a dup, skip it.
				if (!isUnique)
					continue;

				// get the first 2 chars of the name for the button text
				string smartBombButtonText = reward.smartBombName.Substring(0, 2);


				if (GUI.Button(buttonRect, smartBombButtonText))
				{
					gauge.ForceStartSlowMotionWithPowerLevel(i);
				}

				buttonRect.y += buttonRect.height + yInc;
			}
		}
	}
}
