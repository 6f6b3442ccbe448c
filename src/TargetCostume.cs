/*
 * Holds one costume for a target: its material, its attached extras, and a dead material that is
 * built only when first needed. SetIsDead and Reset choose currentMaterial, which callers read.
 * ApplyCostumeObjects and RemoveCostumeObjects pass a start or a stop to each
 * TargetCostumeComponent, which spawns or plays its extra when started and tears it down when
 * stopped.
 */
using UnityEngine;

[System.Serializable]
public class TargetCostume {
	public Material costumeMaterial;
	public string costumeName = string.Empty;
	public bool useDeadMaterial = false;

	public TargetCostumeComponent[] costumeObjects;
	
	[HideInInspector]
	public Material currentMaterial;
	
	/// <summary>
	/// Built the first time it is needed from the costume texture and kept for later deaths. Reset
	/// tints it white rather than discarding it.
	/// </summary>
	private Material deadMaterial;
	
	public bool IsValidCostume()
	{
		if(costumeMaterial == null || costumeName == null)
		{
			return false;
		}
		return true;
	}
	
	public void SetIsDead(bool isDead)
	{
		if(isDead && useDeadMaterial)
		{
			if(deadMaterial == null)
			{
				CreateDeadMaterial();
			}

			// When no dead material could be built because there is no costume material,
			// currentMaterial keeps its previous value instead of falling back to the costume
			// material.
			if(deadMaterial != null)
			{
				currentMaterial = deadMaterial;
			}
		}
		else
		{
			currentMaterial = costumeMaterial;
		}
	}
	
	void CreateDeadMaterial()
	{
		if(deadMaterial != null || costumeMaterial == null)
		{
			return;
		}
		
		deadMaterial = new Material(Shader.Find("Sprite/Simple Texture (Unlit)"));
		deadMaterial.mainTexture = costumeMaterial.mainTexture;
	}

	public void Reset()
	{
		SetIsDead(false);
		if(deadMaterial != null)
		{
			deadMaterial.color = Color.white;
		}
	}
	
	public void ApplyCostumeObjects(GameObject obj)
	{
		if(obj == null || costumeObjects == null)
		{
			return;
		}
		
		for(int i = 0; i < costumeObjects.Length; ++i)
		{
			costumeObjects[i].StartComponent(obj);
		}
	}
	
	public void RemoveCostumeObjects()
	{
		if(costumeObjects == null)
		{
			return;
		}
		
		for(int i = 0; i < costumeObjects.Length; ++i)
		{
			costumeObjects[i].StopComponent();
		}
	}
}

[System.Serializable]
public class TargetCostumeComponent
{
	public enum TargetCostumeComponentType
	{
		Particle,
		GameObject,
		AudioPlayer,
	};
	
	public TargetCostumeComponentType type = TargetCostumeComponentType.GameObject;
	public string objectName;
	public GameObject objectPrefab;

	private GameObject objectActive;
	
	private bool isActive = false;
	
	public virtual void StartComponent(GameObject parent)
	{
		// The flag is set before the per-type checks. A start that returns early therefore still
		// counts as active, and a second call does nothing until StopComponent runs.
		if(isActive)
		{
			return;
		}

		isActive = true;
		switch(type)
		{
		case TargetCostumeComponentType.GameObject:
			if(objectPrefab == null)
			{
				return;
			}
			objectActive = (GameObject)Object.Instantiate(objectPrefab);
			if(objectActive == null)
			{
				return;
			}
			objectActive.transform.parent = parent.transform;
			break;
		case TargetCostumeComponentType.AudioPlayer:
			if(objectName == null)
			{
				return;
			}
			AudioManager.Play(objectName);
			break;
		case TargetCostumeComponentType.Particle:
			if(objectName == null)
			{
				return;
			}
			ParticleEffectID effectID = new ParticleEffectID(objectName);
			objectActive = ParticleEffectFactoryInterface.Instance.InstantiatePfx(effectID, string.Empty, false);
			if(objectActive == null)
			{
				return;
			}
			ParticleInstance psystem = objectActive.GetComponent<ParticleInstance>();
			if(psystem == null)
			{
				return;
			}
			// The position is set before parenting, so the effect appears at the parent's position
			// and then follows the parent.
			objectActive.transform.position = parent.transform.position;
			objectActive.transform.parent = parent.transform;
			psystem.Play();
			break;
		}
	}
	
	public virtual void StopComponent()
	{
		if(!isActive)
		{
			return;
		}
		
		isActive = false;
		switch(type)
		{
		case TargetCostumeComponentType.GameObject:
			if(objectActive == null)
			{
				return;
			}
			GameObject.Destroy(objectActive);
			objectActive = null;
			break;
		case TargetCostumeComponentType.AudioPlayer:
			// A sound that is already playing is not stopped here; only the active flag is
			// cleared.
			break;
		case TargetCostumeComponentType.Particle:
			if(objectActive == null)
			{
				return;
			}
			// Particles are handed back to the factory to finish rather than destroyed outright.
			ParticleEffectFactoryInterface.Instance.OnPfxShouldComplete(objectActive);
			objectActive = null;
			break;
		}
	}
}
