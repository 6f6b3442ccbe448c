/*
 * Reads a projectile smart bomb's editor settings from a binary stream, after the fields the base
 * class reads. The fields are read one after another with no tags, so the order and the version
 * checks must match the stream exactly or every later field shifts. Older streams are upgraded
 * while loading. A single trail particle becomes a one-element array, and throw audio names
 * default to empty. The loaded values are later copied into the runtime projectile bomb by its
 * constructor.
 */
using UnityEngine;

public class SmartBombEditorDataProjectileBase : SmartBombEditorDataBase
{
    public string[] SpawnPointNames = new string[0];
    public string ProjectileCameraName = string.Empty;
    // fx we should instantiate at the position of the projectile
	public SmartBombProjectileBase.SmartBombTrailParticle[] TrailParticles = new SmartBombProjectileBase.SmartBombTrailParticle[0];
    public string DetonationParticleName = string.Empty;
    public float TravelSpeed = 1.0f;
    public float TravelDepth;
    public SmartBombProjectileBase.AnimateToTargetType AnimToTargetType;
    public bool SpawnPointsExpanded = true;
	public string OnProjectileThrowAudioName = string.Empty;
	public string OnProjectileThrowLoopAudioName = string.Empty;

    /// <summary>
    /// Reads, in order: the base fields, a count-prefixed list of spawn point names, and the
    /// animation type as an int. Then it reads PrefabName on old streams only, the camera name, the
    /// trail particles, the detonation name, speed and depth, and then the audio names.
    /// </summary>
    protected override void DoLoad(MTools.MBinaryReader reader, int Version)
    {
        base.DoLoad(reader, Version);
        int numPoints = reader.ReadInt();
        SpawnPointNames = new string[numPoints];
        for (int i = 0; i < numPoints; ++i)
        {
            SpawnPointNames[i] = reader.ReadString();
        }
        AnimToTargetType = (SmartBombProjectileBase.AnimateToTargetType)reader.ReadInt();
		// Only streams older than SMART_BOMB_BASE_UPDATE_VERSION_6 hold PrefabName at this spot.
		// Reading it from newer streams would misalign everything after it.
		if (Version < GameEditorVersions.SMART_BOMB_BASE_UPDATE_VERSION_6)
		{
        PrefabName = reader.ReadString();
		}
        ProjectileCameraName = reader.ReadString();
		// From SMART_BOMB_PROJ_BASE_UPDATE_VERSION_2 on, trails are a count followed by name and
		// joint pairs. Each trail gets a ParticleEffectID built from its name.
		if (Version >= GameEditorVersions.SMART_BOMB_PROJ_BASE_UPDATE_VERSION_2)
		{
			int numTrailParticles = reader.ReadInt();
			TrailParticles = new SmartBombProjectileBase.SmartBombTrailParticle[numTrailParticles];
			for (int i = 0;i < numTrailParticles;i++)
			{
				TrailParticles[i] = new SmartBombProjectileBase.SmartBombTrailParticle();
				TrailParticles[i].trailParticleName = reader.ReadString();
				TrailParticles[i].trailParticleJointName = reader.ReadString();
				TrailParticles[i].trailParticleEffectID = new ParticleEffectID(TrailParticles[i].trailParticleName);
			}
		}
		else
		{
			// Earlier streams always hold exactly one name and joint pair. An empty name gives an
			// empty array instead of a trail with no effect.
			string trailParticleName = reader.ReadString();
			string trailParticleJointName = reader.ReadString();
			
			if (!string.IsNullOrEmpty(trailParticleName))
			{
				TrailParticles = new SmartBombProjectileBase.SmartBombTrailParticle[1];
				TrailParticles[0] = new SmartBombProjectileBase.SmartBombTrailParticle();
				TrailParticles[0].trailParticleName = trailParticleName;
				TrailParticles[0].trailParticleJointName = trailParticleJointName;
				TrailParticles[0].trailParticleEffectID = new ParticleEffectID(TrailParticles[0].trailParticleName);
			}
			else
			{
				TrailParticles = new SmartBombProjectileBase.SmartBombTrailParticle[0];
			}
		}
        DetonationParticleName = reader.ReadString();
        TravelSpeed = reader.ReadSingle();
        TravelDepth = reader.ReadSingle();
		// The two audio names exist only from SMART_BOMB_PROJ_BASE_UPDATE_VERSION_1. Older streams
		// set both to empty so no value from an earlier load is left behind.
		if (Version >= GameEditorVersions.SMART_BOMB_PROJ_BASE_UPDATE_VERSION_1)
		{
			OnProjectileThrowAudioName = reader.ReadString();
			OnProjectileThrowLoopAudioName = reader.ReadString();
		}
		else
		{
			OnProjectileThrowAudioName = OnProjectileThrowLoopAudioName = string.Empty;
		}
    }
}
