/*
 * Serializable handle that names a particle effect and caches its container index: -1 unresolved,
 * -2 failed, otherwise the index.
 */
using System;

using UnityEngine;

[Serializable]
public class ParticleEffectID
{
    public string effectName = string.Empty;
    private int effectID = -1;

    public ParticleEffectID(string ev)
    {
        effectName = ev;
    }

    public int EffectID
    {
        get { return effectID; }
        set { effectID = value; }
    }

	public bool IsValid()
	{
		return effectID != -2;
	}
}
