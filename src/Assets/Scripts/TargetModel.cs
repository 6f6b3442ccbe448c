/*
 * Drives one sliceable, animated target model. Awake finds its parts, gives their renderers
 * trigger colliders, records each part bone's parent and local pose, and builds animation tables
 * from the inspector lists. Update cross-fades to the highest-priority requested animation group,
 * fades the costume after death and closes cuts on a timer. AddCut queues parts and opens a cut.
 * CutCurrentPiecesToCut groups the queue into segments of up to two parts, and Cut, DetachParts
 * and DetachPart move bones under pooled rigidbody body chunks shared by all instances and push
 * them apart. Reset, ResetParentage and HandleBetweenWaveCleanup restore the recorded hierarchy
 * and skinned-mesh bones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MTools;
using UnityEngine;

/// <summary>
/// Per-instance fields describe this model's parts, animation and cut state. The static fields (the
/// chunk pool, the pending-reset list, maxCutCount, the effect IDs and the shader values) are
/// shared by every TargetModel in the scene.
/// </summary>
public class TargetModel : MonoBehaviour
{
    /// <summary>
    /// Found once in Awake by a depth-first exact-name search for BalloonBoneName. It stays null
    /// when that name is empty or no transform under the model matches it.
    /// </summary>
    private Transform balloonBone;

    /// <summary>
    /// Substring tested against renderer and part object names. FindModelParts uses it to pick the
    /// object that blade renderers are moved under, and SetUpModelParts uses it to skip spark
    /// lookup for weapon parts while bWeaponSparks is false.
    /// </summary>
    private const string kWeaponTag = "weapon";
    /// <summary>
    /// Renderers whose name contains this substring do not become model parts. In the
    /// single-Animation layout they are moved under the weapon object instead, so they travel with
    /// it.
    /// </summary>
    private const string kBladeTag = "saber_blade";
    /// <summary>
    /// Suffix that marks bone transforms. SetUpModelParts looks for "&lt;body part name&gt;_bone"
    /// to move a renderer under, and walks up to the nearest ancestor with this suffix to find a
    /// part's parent part.
    /// </summary>
    private const string kBoneTag = "_bone";

    /// <summary>
    /// Number of chunk objects the first Awake creates in the shared pool. FindBodyChunkGameObject
    /// adds more when none is free, so this is a starting size and not a cap.
    /// </summary>
    private const int kInitialNumBodyChunks = 30;
    /// <summary>
    /// Tag written onto every model-part object by NewModelPart. The recursive renderer and spark
    /// searches skip tagged children and their subtrees, so one part's lists never take in another
    /// part's objects.
    /// </summary>
    private const string kModelPartTag = "ModelPart";
    /// <summary>
    /// Appended to the names of the placeholder bones that IsolateSkinnedMesh creates.
    /// ResetParentage destroys every skinned-mesh bone whose name ends with it before putting the
    /// saved bone array back.
    /// </summary>
    private const string kDummySuffix = ".dummy";

    /// <summary>
    /// defaultCostume is built in Awake with useDeadMaterial set, and its material is captured from
    /// the model's first renderer on the first ApplyTargetCostume call. currentCostume is whichever
    /// costume was applied last, and the death fade in Update recolours its material.
    /// </summary>
    private TargetCostume defaultCostume;
    private TargetCostume currentCostume;

    /// <summary>
    /// When non-empty, Awake searches the whole hierarchy for a transform with exactly this name
    /// and keeps it as the balloon bone.
    /// </summary>
    public string BalloonBoneName = string.Empty;
    public string BalloonMeshAtchDeathName = string.Empty;
    public string BalloonPrefabName = string.Empty;

    public Transform GetBalloonBone()
    {
        return balloonBone;
    }

    /// <summary>
    /// Searched by costumeName in ApplyCostume. Awake replaces a null array with an empty one so
    /// that loop can always read Length.
    /// </summary>
    public TargetCostume[] Costumes;

    /// <summary>
    /// Name of the effect PlayLoopingPFX manages. An empty or null name makes PlayLoopingPFX return
    /// at once.
    /// </summary>
    public string loopingPFX;
    /// <summary>
    /// Static, so it is shared by every model. PlayLoopingPFX rebuilds it whenever its effectName
    /// differs from this instance's loopingPFX, so models with different names replace it on each
    /// call.
    /// </summary>
    private static ParticleEffectID loopingPFXID = null;
    private GameObject loopingPFXObj;

    /// <summary>
    /// Lazily creates the looping effect as a child of this model, but only when play is true. A
    /// stop request with no effect object does nothing. A play request restarts the effect only
    /// when it is not already playing, so repeated calls do not cut the effect short.
    /// </summary>
    public void PlayLoopingPFX(bool play)
    {
        if (string.IsNullOrEmpty(loopingPFX))
        {
            return;
        }

        if (loopingPFXID == null || loopingPFXID.effectName != loopingPFX)
        {
            loopingPFXID = new ParticleEffectID(loopingPFX);
        }
        if (loopingPFXID == null)
        {
            return;
        }

        // The effect object is created once and then reused for every later play or stop.
        if (loopingPFXObj == null)
        {
            if (!play)
            {
                return;
            }

            // Spawned at the model's position and then parented to it, so the effect follows the
            // model from then on.
            loopingPFXObj = ParticleEffectFactoryInterface.Instance.InstantiatePfx(loopingPFXID, transform.position);
            if (loopingPFXObj == null)
            {
                return;
            }
            loopingPFXObj.transform.parent = transform;
        }

        ParticleInstance pi = loopingPFXObj.GetComponent<ParticleInstance>();
        if (pi == null)
        {
            return;
        }

        if (play)
        {
            // Reset before Play so a stopped effect starts again from its beginning and not from
            // where it was stopped.
            if (!pi.IsPlaying())
            {
                pi.Reset();
                pi.Play();
            }
        }
        else
        {
            pi.Stop();
        }
    }

    /// <summary>
    /// Shared by all models. DoCutPfx spawns this flash at the chosen spark's x and y.
    /// </summary>
    private static ParticleEffectID impactFlashID = new ParticleEffectID("ImpactFlash");

    [HideInInspector]
    public bool dontManageKillCut;

    /// <summary>
    /// ModelPartInfo entries in discovery order. parentages is indexed by the same positions, so
    /// entries must not be added, removed or reordered after Awake or ResetParentage would restore
    /// bones to the wrong parents.
    /// </summary>
    private MArray modelParts;
    /// <summary>
    /// Static container created by the first Awake. Its children are the pooled chunk objects, and
    /// a chunk with no children of its own counts as free.
    /// </summary>
    private static GameObject BodyChunks = null;
    /// <summary>
    /// Upper limit on cutCount. Cut and AddCut return at once when it is reached, and with the
    /// value 1 the first cut that runs disables the part colliders.
    /// </summary>
    private static int maxCutCount = 1;

    /// <summary>
    /// One entry per model part (that part's bone parent, local position and local rotation at
    /// Awake), plus a final entry at index modelParts.count() for the root transform of the first
    /// part.
    /// </summary>
    private Parentage[] parentages;

    /// <summary>
    /// Indexed by TargetAnimGroupIDs. An entry stays null until AddAnimation gives that group a
    /// clip, and every range-checked method treats a null group as absent.
    /// </summary>
    private AnimInfo[] animationInfos;
    /// <summary>
    /// Holds the transition clip names for each [from group, to group] pair, or null where no
    /// transition is defined.
    /// </summary>
    private MArray[,] transitionAnimationNames;
    public TargetModelInspectorAnimInfo[] TargetModelInspectorAnimations;
    public TargetModelInspectorTransitionAnimInfo[] TargetModelInspectorTransitionAnimInfos;
    /// <summary>
    /// Set only when exactly one Animation exists under the model. That component then drives every
    /// part, IsCharacter is true, and DefaultRootTx is its transform.
    /// </summary>
    private Animation theOneAnimation;
    /// <summary>
    /// The clip now being timed in Update, or null when nothing plays. Its length is in real
    /// seconds, because Update divides the clip length by its speed.
    /// </summary>
    private CurrentAnimation currentAnimation;
    /// <summary>
    /// Set by StopAnimation when the stopped group is the one now playing. The next Update clears
    /// currentAnimation and this flag, so a lower requested group can take over.
    /// </summary>
    private bool bStopCurrentAnimation;

    /// <summary>
    /// Effect objects spawned by DoSparkPfx and ExplodeModel. ClearParticleEffects releases them on
    /// Reset and OnDestroy.
    /// </summary>
    private MArray particleEffects = new MArray();
    /// <summary>
    /// Counts the cuts applied. FallAppartBtmUp and ExplodeModel add the number of parts, any value
    /// above zero stops Update from managing animation, and CutCurrentPiecesToCut treats zero as
    /// the first cut, which takes every part.
    /// </summary>
    private int cutCount;
    /// <summary>
    /// isCutting marks an open cut window. cutStartTime is in realtimeSinceStartup seconds, so the
    /// window closes after cutEndTime real seconds even when Time.timeScale changes.
    /// </summary>
    private bool isCutting;
    private float cutStartTime;
    /// <summary>
    /// Set by FallAppartBtmUp. While it is set, AddCut rejects new cuts and FallAppartBtmUp will
    /// not run twice. Reset clears it after stopping the coroutine.
    /// </summary>
    private bool isFallingApart;
    /// <summary>
    /// Largest part depth found in Awake, starting at -1. CutCurrentPiecesToCut scans depth levels
    /// 0 through this value.
    /// </summary>
    private float maxDepth = -1f;

    /// <summary>
    /// deathColorFadeTimeCurrent at zero means the fade has not begun. Reset sets it back to zero,
    /// and Update clamps it to the shared total of 0.75 seconds.
    /// </summary>
    private float deathColorFadeTimeCurrent;
    private static float deathColorFadeTimeTotal = 0.75f;
    private Color deathColorStart;
    private Color deathColorEnd;

    /// <summary>
    /// Models that were Reset without restoring their hierarchy. HandleBetweenWaveCleanup restores
    /// each one and empties the list, and OnDestroy removes its own model.
    /// </summary>
    private static List<TargetModel> needsResetParentage = new List<TargetModel>();

    /// <summary>
    /// The numeric order is the priority order. GetHighestPriorityAnimIDPlaying scans from eBurning
    /// down, and Update only switches when a higher value is requested. eNumTargetAnimGroups is the
    /// group count used for array sizes and range checks.
    /// </summary>
    public enum TargetAnimGroupIDs : int
    {
        eIdle = 0,
        eLaunching,
        eFalling,
        ePeaking,
        eHitBase,
        eHitUp,
        eHitDown,
        eHitLeft,
        eHitRight,
        eBlocking,
        eDead,
        eBurning,
        eNumTargetAnimGroups
    };

    /// <summary>
    /// One inspector row mapping a clip name to a group. Awake adds it only when
    /// verifyAnimationWithName finds the clip.
    /// </summary>
    [Serializable]
    public class TargetModelInspectorAnimInfo
    {
        public string AnimationName;
        public TargetAnimGroupIDs TargetAnimGroupID;
    }

    /// <summary>
    /// One inspector row naming a clip to play when the model moves from FromAnimGroupID to
    /// ToAnimGroupID. Awake skips clips it cannot find.
    /// </summary>
    [Serializable]
    public class TargetModelInspectorTransitionAnimInfo
    {
        public string AnimationName;
        public TargetAnimGroupIDs FromAnimGroupID;
        public TargetAnimGroupIDs ToAnimGroupID;
    }

    /// <summary>
    /// Per-group state. animNames lists the candidate clips, animIndex is the clip PlayAnimation
    /// picked at random or -1 when the group is not requested, and isLooping decides whether the
    /// clip restarts after it ends.
    /// </summary>
    public class AnimInfo
    {
        public bool isLooping;
        public MArray animNames;
        public int animIndex;
    }

    /// <summary>
    /// Describes one detachable part. rootTx is the transform now carrying the part (DefaultRootTx
    /// at first, a body chunk after a cut), bone is the transform moved when the part detaches,
    /// depth counts parentPart links, and savedBones keeps the skinned mesh's original bone array
    /// until it is reset.
    /// </summary>
    public class ModelPartInfo
    {
        public GameObject gameObject;
        public Animation aanim;
        public MArray meshRenderers;
        public MArray sparks;
        public Transform sparkForThisJoint;
        public Quaternion startRotation;
        public int depth;
        public Transform rootTx;
        public Transform bone;
        public ModelPartInfo parentPart;
        public Transform[] savedBones;

        /// <summary>
        /// True when the part has no renderers or when any renderer's object carries IgnoreCostume.
        /// Costume code skips such parts entirely, including the capture of the default material.
        /// </summary>
        public bool ignoreCostume
        {
            get
            {
                if (meshRenderers == null)
                {
                    return true;
                }

                int count = meshRenderers.count();
                if (count <= 0)
                {
                    return true;
                }

                Renderer r = null;
                for (int i = 0; i < count; i++)
                {
                    r = (Renderer)meshRenderers.objectAtIndex(i);
                    if (r == null)
                    {
                        continue;
                    }

                    if (r.gameObject.GetComponent<IgnoreCostume>() != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Linear search by exact name. DoCutPfx uses it to find, on the other side of a joint, the
        /// spark that matches the joint spark it already has.
        /// </summary>
        public Transform FindSparkWithName(string name)
        {
            for (int i = 0; i < sparks.count(); i++)
            {
                Transform spark = (Transform)sparks.objectAtIndex(i);
                if (spark.name.Equals(name))
                {
                    return spark;
                }
            }

            return null;
        }

        /// <summary>
        /// Averages the centres of the colliders on the part's renderers. Centres (0,0,0) and
        /// (2,4,0) give (1,2,0), a single renderer gives its own centre, and no renderers give
        /// Vector3.zero because the division runs only for counts above one.
        /// </summary>
        public Vector3 GetCenter()
        {
            Vector3 center = Vector3.zero;
            int count = meshRenderers.count();
            for (int i = 0; i < count; i++)
            {
                center += ((Renderer)meshRenderers.objectAtIndex(i)).collider.bounds.center;
            }

            if (count > 1)
            {
                center /= count;
            }

            return center;
        }

        /// <summary>
        /// Unions the renderers' collider bounds. The first bounds replace the default instead of
        /// being added to it, so the world origin is not pulled in. With no renderers the result is
        /// zero-sized bounds at the origin.
        /// </summary>
        public Bounds GetBounds()
        {
            Bounds bounds = new Bounds();

            int count = meshRenderers.count();
            for (int i = 0; i < count; i++)
            {
                Bounds boundsTemp = ((Renderer)meshRenderers.objectAtIndex(i)).collider.bounds;
                if (i == 0)
                {
                    bounds = boundsTemp;
                }
                else
                {
                    bounds.Encapsulate(boundsTemp.max);
                    bounds.Encapsulate(boundsTemp.min);
                }
            }

            return bounds;
        }

        /// <summary>
        /// Returns the part's skinned mesh only when the part has a bone, has exactly one renderer,
        /// that renderer is a SkinnedMeshRenderer, and it sits on the part's own object. Otherwise
        /// it returns null, and DetachSkinnedMesh and ResetParentage leave bone arrays alone.
        /// </summary>
        public SkinnedMeshRenderer GetDetachableSkinnedMesh()
        {
            if (bone == null)
            {
                return null;
            }

            if (meshRenderers.count() != 1)
            {
                return null;
            }

            SkinnedMeshRenderer smr = meshRenderers.objectAtIndex(0) as SkinnedMeshRenderer;
            if (smr == null)
            {
                return null;
            }

            if (smr.gameObject != gameObject)
            {
                return null;
            }

            return smr;
        }
    };

    public bool IsCharacter
    {
        get { return theOneAnimation != null; }
    }

    /// <summary>
    /// Initial rootTx of every part and the value ResetParentage restores. It depends on
    /// theOneAnimation, so it must be read after FindModelParts has set that field.
    /// </summary>
    public Transform DefaultRootTx
    {
        get
        {
            return theOneAnimation != null ? theOneAnimation.transform : transform;
        }
    }

    public string GetCurrentAnimName()
    {
        if (currentAnimation == null)
        {
            return string.Empty;
        }

        return currentAnimation.animationName;
    }

    /// <summary>
    /// Fraction of the current clip played. Time 0.5 with length 2 gives 0.25, a zero length
    /// reports 1, and no current animation reports 0.
    /// </summary>
    public float GetCurrentAnimPercentDone()
    {
        if (currentAnimation == null)
        {
            return 0.0f;
        }

        return currentAnimation.length != 0.0f ? (currentAnimation.time / currentAnimation.length) : 1.0f;
    }

    public class CurrentAnimation
    {
        public string animationName;
        public bool isTransition;
        public float time;
        public float length;
        public int animGroupID;
    }

    private struct Parentage
    {
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation;
    }

    /// <summary>
    /// Seconds of real time a cut window stays open before Update calls EndCut. It is public and
    /// can change, and Reset sets it back to 0.075.
    /// </summary>
    public float cutEndTime = 0.075f;
    /// <summary>
    /// Copied from the weapon's slash velocity when a cut starts and zeroed when it ends.
    /// </summary>
    private Vector2 cutVelocity = Vector2.zero;
    private MArray piecesToCut = new MArray();
    /// <summary>
    /// StartCut sets this false. Update sets it true again once the hit box no longer intersects
    /// the weapon's active collider bounds. While it is false, a living target with a hit box
    /// rejects new cuts unless a cut window is still open.
    /// </summary>
    private bool cutLeftHitBox = true;

    public Vector2 GetCutVelocity()
    {
        return cutVelocity;
    }

    private bool bWeaponSparks;
    /// <summary>
    /// Optional. Awake makes it a trigger on the Targets layer. When it is set and the target is
    /// alive, AddCut opens and closes a cut at once and then waits for the weapon to leave it.
    /// </summary>
    public BoxCollider hitBox;

    private ParticleEffectID explosionPrefabIDX;
    private ParticleEffectID sparkPrefabIDX;

    /// <summary>
    /// Backed by sparkPrefabIDX. The getter returns null until a name is set, and DoSparkPfx relies
    /// on that to skip sparks. The setter builds a new ID only when the name changes.
    /// </summary>
    [HideInInspector]
    public string sparkPrefabName
    {
        get
        {
            if (sparkPrefabIDX == null)
            {
                return null;
            }
            return sparkPrefabIDX.effectName;
        }
        set { if (sparkPrefabName != value) { sparkPrefabIDX = new ParticleEffectID(value); } }
    }

    /// <summary>
    /// Backed by explosionPrefabIDX, in the same way as sparkPrefabName. The getter is null until a
    /// name has been assigned.
    /// </summary>
    [HideInInspector]
    public string explosionPrefabName
    {
        get
        {
            if (explosionPrefabIDX == null)
            {
                return null;
            }
            return explosionPrefabIDX.effectName;
        }
        set
        {
            if (explosionPrefabName != value)
            {
                explosionPrefabIDX = new ParticleEffectID(value);
            }
        }
    }

    [HideInInspector]
    public string explosionSoundName;

    [HideInInspector]
    public Target target;

    /// <summary>
    /// The order of steps matters. SetUpModelParts can move renderers and replace a part's bone, so
    /// the parentages snapshot must come after it. verifyAnimationWithName needs modelParts and
    /// theOneAnimation. ApplyDefaultCostume needs the part list to capture the default material.
    /// </summary>
    void Awake()
    {
        defaultCostume = new TargetCostume();
        defaultCostume.useDeadMaterial = true;
        currentCostume = defaultCostume;

        if (Costumes == null)
        {
            Costumes = new TargetCostume[0];
        }

        // Only the first model to wake builds the shared pool. Later models reuse it, and
        // FindBodyChunkGameObject grows it on demand.
        if (BodyChunks == null)
        {
            BodyChunks = new GameObject("Body Parts");
            BodyChunks.AddComponent<Acceleration>();

            for (int i = 0; i < kInitialNumBodyChunks; ++i)
            {
                GameObject bodyChunk = new GameObject("BodyChunk");
                InitBodyChunk(bodyChunk);
            }
        }

        if (BalloonBoneName != string.Empty)
        {
            balloonBone = FindBone(this.gameObject.transform, BalloonBoneName);
        }

        SetUpModelParts();

        animationInfos = new AnimInfo[(int)TargetAnimGroupIDs.eNumTargetAnimGroups];
        for (int i = 0; i < (int)TargetAnimGroupIDs.eNumTargetAnimGroups; ++i)
        {
            animationInfos[i] = null;
        }

        transitionAnimationNames = new MArray[(int)TargetAnimGroupIDs.eNumTargetAnimGroups, (int)TargetAnimGroupIDs.eNumTargetAnimGroups];
        for (int i = 0; i < (int)TargetAnimGroupIDs.eNumTargetAnimGroups; ++i)
        {
            for (int j = 0; j < (int)TargetAnimGroupIDs.eNumTargetAnimGroups; ++j)
            {
                transitionAnimationNames[i, j] = null;
            }
        }

        int myModelPartsCount = modelParts.count();
        // One slot per part plus a final slot for the root transform.
        parentages = new Parentage[myModelPartsCount + 1];

        for (int i = 0; i < myModelPartsCount; ++i)
        {
            ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);
            Transform bone = info.bone;

            parentages[i].parent = bone.parent;
            parentages[i].localPosition = bone.localPosition;
            parentages[i].localRotation = bone.localRotation;

            if (info.depth > maxDepth)
            {
                maxDepth = info.depth;
            }
        }

        // Reads the first part, so at least one part must exist. Every part starts with the same
        // rootTx, so the first stands for all of them.
        ModelPartInfo mpi = (ModelPartInfo)modelParts.objectAtIndex(0);
        if (mpi.rootTx.parent != null)
        {
            parentages[myModelPartsCount].parent = mpi.rootTx.parent;
            parentages[myModelPartsCount].localPosition = mpi.rootTx.localPosition;
            parentages[myModelPartsCount].localRotation = mpi.rootTx.localRotation;
        }
        else
        {
            // A null root parent makes ResetParentage skip restoring the root.
            parentages[myModelPartsCount].parent = null;
        }

        if (TargetModelInspectorAnimations != null)
        {
            foreach (TargetModelInspectorAnimInfo targetModelInspectorAnimInfo in TargetModelInspectorAnimations)
            {
                // Names that are empty or not found on any Animation are dropped, so a group can
                // stay null and PlayAnimation will ignore it.
                if (!this.verifyAnimationWithName(targetModelInspectorAnimInfo.AnimationName))
                {
                    continue;
                }

                AddAnimation(targetModelInspectorAnimInfo.AnimationName, targetModelInspectorAnimInfo.TargetAnimGroupID);
            }
        }

        if (TargetModelInspectorTransitionAnimInfos != null)
        {
            foreach (TargetModelInspectorTransitionAnimInfo targetModelTransitionInspectorAnimInfo in TargetModelInspectorTransitionAnimInfos)
            {
                if (!this.verifyAnimationWithName(targetModelTransitionInspectorAnimInfo.AnimationName))
                {
                    continue;
                }

                AddTransitionAnimation(targetModelTransitionInspectorAnimInfo.AnimationName, targetModelTransitionInspectorAnimInfo.FromAnimGroupID, targetModelTransitionInspectorAnimInfo.ToAnimGroupID);
            }
        }

        // Puts the hit box on the Targets layer as a trigger, the same as the part colliders.
        if (hitBox != null)
        {
            hitBox.isTrigger = true;
            hitBox.gameObject.layer = LayerMask.NameToLayer("Targets");
        }

        // Forced, so the default costume is applied even though it is already current, and the
        // first call also captures the default material.
        ApplyDefaultCostume(true);
    }

    void Start()
    {
    }

    void Update()
    {
        // Nothing runs before the game starts, not even the cut timeout or the death fade.
        if (!Game.Instance.GameStarted)
        {
            return;
        }

        // A zero deltaTime, such as while paused, neither starts nor advances the fade.
        if ((target.IsDead()) && currentCostume.useDeadMaterial && Time.deltaTime != 0.0f)
        {
            // First fade frame: mark the costume dead, take the end colour from the current
            // chapter and the start colour from the costume material, then reapply the costume
            // forced with skipReset, so costume.Reset is not called on the costume just marked
            // dead.
            if (deathColorFadeTimeCurrent == 0.0f)
            {
                if (currentCostume == null)
                {
                    currentCostume = defaultCostume;
                }

                currentCostume.SetIsDead(true);
                deathColorEnd = ChapterManager.Instance.GetCurrentChapter().targetColor;
                deathColorStart = currentCostume.currentMaterial.color;
                ApplyTargetCostume(currentCostume, true, true);
            }

            if (deathColorFadeTimeCurrent < deathColorFadeTimeTotal)
            {
                // With deltaTime 0.25 the timer reads 0.25, 0.5 and then 0.75, giving lerp factors
                // of one third, two thirds and one. Clamping at the total ends the fade exactly on
                // deathColorEnd.
                deathColorFadeTimeCurrent = Mathf.Clamp(deathColorFadeTimeCurrent + Time.deltaTime, 0.0f, deathColorFadeTimeTotal);

                Color lerpColor = Color.Lerp(deathColorStart, deathColorEnd, deathColorFadeTimeCurrent / deathColorFadeTimeTotal);
                currentCostume.currentMaterial.color = lerpColor;

            }
        }

        Weapon w = Armory.Instance.GetCurrentWeapon();
        if (hitBox != null && !cutLeftHitBox)
        {
            // Once the hit box and the weapon's active collider no longer overlap, the next cut is
            // allowed.
            cutLeftHitBox = !hitBox.bounds.Intersects(w.GetActiveColliderBounds());
        }

        // Measured in real time, so a slowed timeScale does not hold a cut open longer.
        if (isCutting && (Time.realtimeSinceStartup - cutStartTime) >= cutEndTime)
        {
            EndCut();
        }

        // After the first cut, or with no parts at all, animation is no longer managed here.
        if (modelParts.count() <= 0 || cutCount > 0)
        {
            return;
        }

        // Recorded before any stop request is applied, so a transition can still be chosen from
        // the group that was playing.
        int lastAnimGroupIDPlaying = currentAnimation != null ? currentAnimation.animGroupID : -1;
        int highestAnimGroupIDPlaying = GetHighestPriorityAnimIDPlaying();

        if (bStopCurrentAnimation)
        {
            currentAnimation = null;
            bStopCurrentAnimation = false;
        }

        //if we are not animating or have a new animIDToPlay
        if (currentAnimation == null || highestAnimGroupIDPlaying > currentAnimation.animGroupID)
        {
            if (highestAnimGroupIDPlaying == -1)
            {
                return;
            }

            if (currentAnimation == null)
            {
                currentAnimation = new CurrentAnimation();
            }

            // Example: eIdle (0) is playing and eHitUp (5) is requested. If transitions from 0 to
            // 5 exist, one is played first, and the group's own clip follows once it finishes.
            if (lastAnimGroupIDPlaying != -1 && transitionAnimationNames[lastAnimGroupIDPlaying, highestAnimGroupIDPlaying] != null && transitionAnimationNames[lastAnimGroupIDPlaying, highestAnimGroupIDPlaying].count() > 0)
            {
                currentAnimation.isTransition = true;
                currentAnimation.animationName = (string)transitionAnimationNames[lastAnimGroupIDPlaying, highestAnimGroupIDPlaying].objectAtIndex(UnityEngine.Random.Range(0, transitionAnimationNames[lastAnimGroupIDPlaying, highestAnimGroupIDPlaying].count() - 1));
            }
            else
            {
                // Uses the clip index PlayAnimation chose for the group, so the same clip plays
                // for as long as the group stays requested.
                currentAnimation.animationName = (string)animationInfos[highestAnimGroupIDPlaying].animNames.objectAtIndex(animationInfos[(int)highestAnimGroupIDPlaying].animIndex);
                currentAnimation.isTransition = false;
            }

            currentAnimation.animGroupID = highestAnimGroupIDPlaying;
        }
        else
        {
            //update current animation time
            currentAnimation.time += Time.deltaTime;
            // Keeps counting until the clip's real length is reached, and only then falls through
            // to choose what plays next.
            if (currentAnimation.time < currentAnimation.length)
            {
                return;
            }

            // The transition has ended, so the requested group's chosen clip replaces it without
            // picking a new index.
            if (currentAnimation.isTransition)
            {
                currentAnimation.animationName = (string)animationInfos[(int)highestAnimGroupIDPlaying].animNames.objectAtIndex(animationInfos[(int)highestAnimGroupIDPlaying].animIndex);
                currentAnimation.isTransition = false;
            }
            else
            {
                // A non-looping clip that ended is stopped, and the method returns so the next
                // Update can pick a lower group. A looping clip falls through and restarts.
                if (StopAnimationIfNotLooping((TargetAnimGroupIDs)currentAnimation.animGroupID) == true)
                {
                    return;
                }
            }
        }

        if (currentAnimation == null)
        {
            return;
        }

        Animation targetAnim = GetAnimation();
        if (targetAnim == null)
        {
            return;
        }

        AnimationState animState = targetAnim[currentAnimation.animationName];
        // Real length is clip length divided by speed, so a 1.2-second clip at speed 2 lasts 0.6
        // seconds. A zero speed is replaced by float.MinValue so no division by zero occurs.
        currentAnimation.length = animState.length / (animState.speed != 0.0f ? animState.speed : float.MinValue);

        // The time restarts at zero each time a clip starts or loops.
        currentAnimation.time = 0.0f;
        StartAnimating();
        return;
    }

    /// <summary>
    /// Derives a body-part name from the part's object name in one of two ways. Without its own
    /// Animation, everything up to the last ':' is dropped ("Enemy:arm_L" becomes "arm_L"; no colon
    /// leaves the name unchanged). With an Animation, the '_' pieces after the last "rig" piece are
    /// kept ("enemy_rig_arm_L" becomes "arm_L").
    /// </summary>
    public static string GetBodyPartName(ModelPartInfo info)
    {
        string gameObjectPath = info.gameObject.name;
        if (gameObjectPath == null)
        {
            return string.Empty;
        }

        if (info.aanim == null)
        {
            int separatorIndex = gameObjectPath.LastIndexOf(":");
            gameObjectPath = gameObjectPath.Remove(0, separatorIndex + 1);
        }
        else
        {
            string resultPath = string.Empty;
            string[] components = gameObjectPath.Split('_');
            // Walks the pieces from the end and prepends each one with a trailing '_' until a
            // "rig" piece is met. The final Remove then drops the last trailing '_'.
            for (int i = components.Length - 1; i >= 0 && !components[i].Equals("rig"); i--)
            {
                resultPath = resultPath.Insert(0, components[i] + "_");
            }
            resultPath = resultPath.Remove(resultPath.Length - 1);

            gameObjectPath = resultPath;
        }

        return gameObjectPath;
    }

    /// <summary>
    /// Runs after FindModelParts in three passes. The first adds colliders and listeners and moves
    /// renderers under matching "_bone" transforms. The second links each part to its parent part.
    /// The third sets depths and collects sparks. Body-part names are computed once up front so
    /// every pass uses the same names.
    /// </summary>
    private void SetUpModelParts()
    {
        this.FindModelParts();

        // precalc body part names
        string[] bodyPartNames = new string[modelParts.count()];
        for (int i = 0; i < modelParts.count(); i++)
        {
            ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);
            bodyPartNames[i] = TargetModel.GetBodyPartName(info);
        }

        for (int i = 0; i < modelParts.count(); i++)
        {
            ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);

            // find rig root and root
            Transform rigRootTx = this.FindRigRoot(info, null);

            this.FindSkinnedMeshRenderers(info);

            // Every renderer gets a trigger BoxCollider on the Targets layer (one is added only if
            // missing) and a listener that points back at this part and model. SetUpModelParts
            // runs once, from Awake, so each renderer gets one listener.
            for (int j = 0; j < info.meshRenderers.count(); ++j)
            {
                Renderer meshRenderer = (Renderer)info.meshRenderers.objectAtIndex(j);

                BoxCollider boxCollider = meshRenderer.gameObject.GetComponent<BoxCollider>();
                if (boxCollider == null)
                {
                    boxCollider = meshRenderer.gameObject.AddComponent<BoxCollider>();
                }

                boxCollider.isTrigger = true;

                TargetModelColliderListener tmcl = meshRenderer.gameObject.AddComponent<TargetModelColliderListener>();
                tmcl.partInfo = info;
                tmcl.model = this;

                boxCollider.gameObject.layer = LayerMask.NameToLayer("Targets");

                // if there is a rig root we need to look for a proper _bone, or it needs to already be parented
                if (rigRootTx == null)
                {
                    continue;
                }

                // check if mesh is already parented
                Transform meshParent = rigRootTx.gameObject.transform;
                bool meshParented = false;
                while (meshParent != null)
                {
                    Renderer parentRenderer = meshParent.gameObject.GetComponent<Renderer>();
                    if (parentRenderer != null && parentRenderer == meshRenderer)
                    {
                        meshParented = true;
                        break;
                    }

                    meshParent = meshParent.parent;
                }

                if (meshParented) 
                {
                    continue;
                }

                // Example: body part "arm_L" gives "arm_L_bone". The search matches by suffix, so
                // "upper_arm_L_bone" also matches, and the first depth-first hit wins. The rig
                // root is searched before the whole model.
                string expectedBoneName = bodyPartNames[i] + kBoneTag;
                Transform newParent = FindChildByNameEnding(rigRootTx.gameObject.transform, expectedBoneName, null);

                // if(newParent == null) just look for a bone with a mathcing name, abandon our attempts at formatting and search through all bones
                if (newParent == null) 
                {
                    newParent = FindChildByNameEnding(this.gameObject.transform, expectedBoneName, null);
                }

                // The renderer moves under the bone. For parts without their own Animation that
                // bone also becomes info.bone, so detaching the part moves the bone and the mesh
                // with it.
                if (newParent != null)
                {
                    meshRenderer.gameObject.transform.parent = newParent;
                    if (info.aanim == null)
                    {
                        info.bone = newParent;
                    }
                 }
            }
        }

        // A part whose object's parent is another tagged part takes that part as its parent.
        // Otherwise the nearest ancestor of its bone whose name ends in "_bone" is matched against
        // the other parts' bones. A part with no match keeps a null parentPart.
        for (int i = 0; i < modelParts.count(); i++)
        {
            ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);

            // Requires every part object to have a parent transform, which holds because parts are
            // found under this model.
            GameObject parentObject = info.gameObject.transform.parent.gameObject;
            if (parentObject.CompareTag(kModelPartTag))
            {
                for (int j = 0; j < modelParts.count(); ++j)
                {
                    ModelPartInfo other = (ModelPartInfo)modelParts.objectAtIndex(j);

                    if (other == info)
                    {
                        continue;
                    }

                    if (parentObject == other.gameObject)
                    {
                        info.parentPart = other;
                        break;
                    }
                }
            }
            else if (info.bone != null)
            {
                Transform boneParentTx = info.bone.parent;
                // Skips intermediate transforms that are not bones, so the parent part is the one
                // owning the nearest "_bone" ancestor.
                while (boneParentTx != null && !boneParentTx.name.EndsWith(kBoneTag))
                {
                    boneParentTx = boneParentTx.parent;
                }
                if (boneParentTx == null)
                {
                    continue;
                }

                for (int j = 0; j < modelParts.count(); ++j)
                {
                    ModelPartInfo other = (ModelPartInfo)modelParts.objectAtIndex(j);

                    if (other == info)
                    {
                        continue;
                    }

                    if (boneParentTx == other.bone)
                    {
                        info.parentPart = other;
                        break;
                    }
                }
            }
        }

        for (int i = 0; i < modelParts.count(); ++i)
        {
            ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);

            // Depth counts parentPart links up to the top part. Hand to forearm to upper arm to
            // null gives the hand a depth of 2.
            info.depth = 0;
            ModelPartInfo parentInfo = info.parentPart;
            while (parentInfo != null)
            {
                info.depth += 1;
                parentInfo = parentInfo.parentPart;

            }

            // The sparks are cleared before they are found again, so the lists hold only what lies
            // under the part's current bone.
            info.sparks.clear();
            info.sparkForThisJoint = null;

            // While bWeaponSparks is false, parts whose object name contains the weapon tag get no
            // sparks and no joint spark.
            if (bWeaponSparks == false && info.gameObject.name.Contains(kWeaponTag))
            {
                continue;
            }

            // Example: body part "arm_L" looks for a joint spark named exactly "arm_L_spark". Any
            // transform whose name contains "spark" goes into the general list.
            string sparkName = bodyPartNames[i] + "_spark";
            this.FindSparks(info.bone, info.sparks, sparkName, ref info.sparkForThisJoint);
        }
    }

    private Transform FindRigRoot(ModelPartInfo info, string rootPrefix)
    {
        // A null rootPrefix makes FindChildByNameEnding accept a match with any prefix.
        Transform partTx = (info.aanim == null) ? gameObject.transform : info.aanim.transform;
        Transform rigRootTx = FindChildByNameEnding(partTx, "root", rootPrefix);
        return rigRootTx;
    }

    /// <summary>
    /// Collects every Renderer, skinned or not: the part's own renderer first, then renderers on
    /// descendants that are not inside another tagged part.
    /// </summary>
    private void FindSkinnedMeshRenderers(ModelPartInfo info)
    {
        info.meshRenderers.clear();

        Renderer meshRenderer = info.gameObject.GetComponent<Renderer>();
        if (meshRenderer != null)
        {
            info.meshRenderers.addObject(meshRenderer);
        }

        FindSkinnedMeshRenderers(info.gameObject, info.meshRenderers);
    }

    /// <summary>
    /// Depth-first. A tagged child is skipped together with its subtree, so nested parts keep their
    /// own renderers.
    /// </summary>
    private void FindSkinnedMeshRenderers(GameObject obj, MArray inSkinnedMeshRenderers)
    {
        foreach (Transform child in obj.transform)
        {
            if (child.CompareTag(kModelPartTag))
            {
                continue;
            }

            Renderer meshRenderer = child.gameObject.GetComponent<Renderer>();
            if (meshRenderer != null)
            {
                inSkinnedMeshRenderers.addObject(meshRenderer);
            }

            FindSkinnedMeshRenderers(child.gameObject, inSkinnedMeshRenderers);
        }
    }

    /// <summary>
    /// Depth-first under the part's bone, skipping tagged subtrees. Every name containing "spark"
    /// joins the list. When several children are named exactly jointSparkName, the last one visited
    /// becomes the joint spark.
    /// </summary>
    private void FindSparks(Transform parent, MArray sparkTransforms, string jointSparkName, ref Transform sparkForThisJoint)
    {
        foreach (Transform child in parent)
        {
            if (child.CompareTag(kModelPartTag))
            {
                continue;
            }

            if (child.name.Contains("spark"))
            {
                sparkTransforms.addObject(child);
            }

            if (child.name == jointSparkName)
            {
                sparkForThisJoint = child;
            }

            FindSparks(child, sparkTransforms, jointSparkName, ref sparkForThisJoint);
        }
    }

    /// <summary>
    /// Depth-first pre-order search that includes current itself. It returns the first transform
    /// whose name matches exactly, or null.
    /// </summary>
    public Transform FindBone(Transform current, string name)
    {
        if (current.name == name)
        {
            return current;
        }

        for (int i = 0; i < current.GetChildCount(); i++)
        {
            Transform ret = FindBone(current.GetChild(i), name);

            if (ret != null)
            {
                return ret;
            }
        }

        return null;
    }

    /// <summary>
    /// Picks the layout. With exactly one Animation, every renderer except blade renderers becomes
    /// a part and that Animation drives them all. Otherwise each object carrying an Animation
    /// becomes a part, and with no Animation at all the list stays empty.
    /// </summary>
    private void FindModelParts()
    {
        if (modelParts == null)
        {
            modelParts = new MArray();
        }
        else
        {
            modelParts.fullClear();
        }

        Animation[] animations = GetComponentsInChildren<Animation>();
        if (animations.Length == 1)
        {
            // Must be set before NewModelPart runs, because DefaultRootTx, read there for each
            // part's rootTx, depends on it.
            theOneAnimation = animations[0];
            theOneAnimation.localBounds = new Bounds(Vector3.zero, Vector3.one * 10);

            List<GameObject> children = new List<GameObject>();
            GameObject weaponObject = null;

            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                if (renderer.name.Contains(kBladeTag))
                {
                    children.Add(renderer.gameObject);
                }
                else
                {
                    // The weapon renderer still becomes a part. If several names contain the
                    // weapon tag, the last one found is the one blades are moved under.
                    if (renderer.name.Contains(kWeaponTag))
                    {
                        weaponObject = renderer.gameObject;
                    }

                    NewModelPart(renderer.gameObject);
                }
            }

            // Blades are moved under the weapon only when a weapon object was found. Otherwise
            // they stay where they are and are not parts.
            if (weaponObject != null)
            {
                foreach (GameObject child in children)
                {
                    child.transform.parent = weaponObject.transform;
                }
            }
        }
        else
        {
            foreach (Animation anim in animations)
            {
                NewModelPart(anim.gameObject);
            }
        }
    }

    /// <summary>
    /// Tags the object so recursive searches stop at it, and starts the part with DefaultRootTx as
    /// its root and its own transform as its bone. SetUpModelParts fills in the parent part, depth
    /// and sparks afterwards.
    /// </summary>
    private void NewModelPart(GameObject obj)
    {
        obj.tag = kModelPartTag;

        ModelPartInfo info = new ModelPartInfo();
        info.gameObject = obj;
        info.aanim = obj.GetComponent<Animation>();
        info.meshRenderers = new MArray();
        info.sparks = new MArray();

        info.depth = 0;
        info.sparkForThisJoint = null;
        info.startRotation = obj.transform.localRotation;

        info.rootTx = DefaultRootTx;
        info.bone = obj.transform;
        info.parentPart = null;
        info.savedBones = null;

        this.modelParts.addObject(info);

        if (info.aanim != null)
        {
            // Gives each part Animation the same fixed 10-unit local bounds used for the
            // single-Animation case.
            info.aanim.localBounds = new Bounds(Vector3.zero, Vector3.one * 10);
        }
    }

    /************************** BODY CHUNK FUNCTIONS ********************************/

    private bool IsChildOfBodyChunkTransform(GameObject obj, ref GameObject bodyChunk)
    {
        // Walks up from obj. The ancestor whose parent is the pool container is the chunk, and it
        // is written to bodyChunk. Returns false when obj is not inside the pool.
        while (obj.transform.parent != null)
        {
            if (obj.transform.parent == BodyChunks.transform)
            {
                bodyChunk = obj;
                return true;
            }
            obj = obj.transform.parent.gameObject;
        }
        return false;
    }

    /// <summary>
    /// True when no other part shares this part's rootTx, meaning it travels alone on its root.
    /// </summary>
    private bool IsPartDetachedAlone(ModelPartInfo info)
    {
        int count = modelParts.count();
        for (int i = 0; i < count; ++i)
        {
            ModelPartInfo modelPartInfo = (ModelPartInfo)modelParts.objectAtIndex(i);
            if (modelPartInfo != info && modelPartInfo.rootTx == info.rootTx)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true when the named clip exists: on the single Animation if there is one, otherwise
    /// on any part's Animation. The try blocks cover both a null state and an exception from the
    /// indexer.
    /// </summary>
    private bool verifyAnimationWithName(String name)
    {
        if (String.IsNullOrEmpty(name))
        {
            return false;
        }

        if (theOneAnimation != null)
        {
            AnimationState testAnim = null;

            try
            {
                testAnim = theOneAnimation[name];
            }
            catch
            {
                testAnim = null;
            }

            return testAnim != null;
        }

        int modelPartsCount = modelParts.count();
        for (int i = 0; i < modelPartsCount; i++)
        {
            Animation anim = null;
            AnimationState animState = null;

            try
            {
                anim = ((ModelPartInfo)modelParts.objectAtIndex(i)).aanim;
                if (anim == null)
                {
                    continue;
                }

                animState = anim[name];
            }
            catch
            {
                animState = null;
            }

            if (animState != null)
            {
                return true;
            }
        }

        return false;
    }

    /************************** ANIMATION FUNCTIONS ********************************/
    private void AddAnimation(string animationName, TargetAnimGroupIDs targetAnimGroupID)
    {
        // Out-of-range groups are ignored. A group is created lazily with animIndex -1, so adding
        // clips never requests one. Adding the same name twice lists it twice.
        if ((int)targetAnimGroupID < 0 || (int)targetAnimGroupID >= (int)TargetAnimGroupIDs.eNumTargetAnimGroups)
        {
            return;
        }

        if (animationInfos[(int)targetAnimGroupID] == null)
        {
            animationInfos[(int)targetAnimGroupID] = new AnimInfo();
            animationInfos[(int)targetAnimGroupID].animIndex = -1;
            animationInfos[(int)targetAnimGroupID].animNames = new MArray();
            animationInfos[(int)targetAnimGroupID].isLooping = false;
        }

        animationInfos[(int)targetAnimGroupID].animNames.addObject(animationName);
    }

    private void AddTransitionAnimation(string animationName, TargetAnimGroupIDs fromAnimGroupID, TargetAnimGroupIDs toAnimGroupID)
    {
        // Ignored unless both group IDs are in range. The list for each pair is created on first
        // use.
        if ((int)fromAnimGroupID < 0 || (int)fromAnimGroupID >= (int)TargetAnimGroupIDs.eNumTargetAnimGroups || (int)toAnimGroupID < 0 || (int)toAnimGroupID >= (int)TargetAnimGroupIDs.eNumTargetAnimGroups)
        {
            return;
        }

        if (transitionAnimationNames[(int)fromAnimGroupID, (int)toAnimGroupID] == null)
        {
            transitionAnimationNames[(int)fromAnimGroupID, (int)toAnimGroupID] = new MArray();
        }

        transitionAnimationNames[(int)fromAnimGroupID, (int)toAnimGroupID].addObject(animationName);
    }

    /// <summary>
    /// Requests a group. isLooping is overwritten on every call, but a clip is picked only when the
    /// group is not already requested, so repeated calls keep the same clip. With three clips,
    /// Random.Range(0, 3) picks index 0, 1 or 2.
    /// </summary>
    public void PlayAnimation(TargetAnimGroupIDs targetAnimGroupID, bool isLooping)
    {
        if ((int)targetAnimGroupID < 0 || (int)targetAnimGroupID >= (int)TargetAnimGroupIDs.eNumTargetAnimGroups || animationInfos[(int)targetAnimGroupID] == null)
        {
            return;
        }

        AnimInfo animInfo = animationInfos[(int)targetAnimGroupID];
        animInfo.isLooping = isLooping;

        if (animInfo.animIndex != -1)
        {
            return;
        }

        animInfo.animIndex = UnityEngine.Random.Range(0, animInfo.animNames.count());
    }

    /// <summary>
    /// Reports whether the group is requested (has a chosen clip), not whether Unity is playing it
    /// at this moment.
    /// </summary>
    public bool IsAnimationPlaying(TargetAnimGroupIDs targetAnimGroupID)
    {
        if ((int)targetAnimGroupID < 0 || (int)targetAnimGroupID >= (int)TargetAnimGroupIDs.eNumTargetAnimGroups || animationInfos[(int)targetAnimGroupID] == null)
        {
            return false;
        }

        AnimInfo animInfo = animationInfos[(int)targetAnimGroupID];
        return animInfo.animIndex != -1;
    }

    /// <summary>
    /// Clears the request and looping. If this group is the one now playing, Update drops it on the
    /// next frame through bStopCurrentAnimation.
    /// </summary>
    public void StopAnimation(TargetAnimGroupIDs targetAnimGroupID)
    {
        if ((int)targetAnimGroupID < 0 || (int)targetAnimGroupID >= (int)TargetAnimGroupIDs.eNumTargetAnimGroups || animationInfos[(int)targetAnimGroupID] == null)
        {
            return;
        }

        AnimInfo animInfo = animationInfos[(int)targetAnimGroupID];

        animInfo.animIndex = -1;
        animInfo.isLooping = false;
        if (currentAnimation != null && currentAnimation.animGroupID == (int)targetAnimGroupID)
        {
            bStopCurrentAnimation = true;
        }
    }

    /// <summary>
    /// Returns true when the group was not looping and has been stopped. Out-of-range or empty
    /// groups return false.
    /// </summary>
    private bool StopAnimationIfNotLooping(TargetAnimGroupIDs targetAnimGroupID)
    {
        if ((int)targetAnimGroupID < 0 || (int)targetAnimGroupID >= (int)TargetAnimGroupIDs.eNumTargetAnimGroups || animationInfos[(int)targetAnimGroupID] == null)
        {
            return false;
        }

        AnimInfo animInfo = animationInfos[(int)targetAnimGroupID];

        if (!animInfo.isLooping)
        {
            StopAnimation(targetAnimGroupID);
        }

        return !animInfo.isLooping;
    }

    /// <summary>
    /// Returns the highest index that holds an animation intended to be played, or -1 if there is none.
    /// </summary>
    private int GetHighestPriorityAnimIDPlaying()
    {
        int highest = -1;

        // Example: if eDead (10) and eIdle (0) are both requested, the scan starts at eBurning and
        // stops at eDead, returning 10.
        for (int i = (int)TargetAnimGroupIDs.eBurning; i >= (int)TargetAnimGroupIDs.eIdle; --i)
        {
            if (animationInfos[i] == null)
            {
                continue;
            }

            AnimInfo animInfo = animationInfos[i];

            if (animInfo.animIndex != -1)
            {
                highest = i;
                break;
            }
        }

        return highest;
    }

    /************************** PARTICLE EFFECTS FUNCTIONS ********************************/
    public void ClearParticleEffects()
    {
        if (ParticleEffectFactoryInterface.ShouldDestroyParticles())
        {
            for (int i = 0; i < particleEffects.count(); ++i)
            {
                GameObject particleEffect = (GameObject)particleEffects.objectAtIndex(i);
                if (particleEffect != null)
                {
                    DestroyImmediate(particleEffect.gameObject);
                }
            }
        }
        else
        {
            for (int i = 0; i < particleEffects.count(); ++i)
            {
                GameObject particleEffect = (GameObject)particleEffects.objectAtIndex(i);
                ParticleEffectFactoryInterface.Instance.OnPfxShouldComplete(particleEffect);
            }
        }

        particleEffects.clear();
    }

    /// <summary>
    /// Forgets every pending model without restoring any of them.
    /// </summary>
    public static void Clear()
    {
        needsResetParentage.Clear();
    }

    /// <summary>
    /// Calls ResetParentage(false) so no model removes itself from the list while the foreach is
    /// enumerating it, because changing a List during a foreach throws. The list is emptied
    /// afterwards, and the shared pool container is moved to a fixed position.
    /// </summary>
    public static void HandleBetweenWaveCleanup()
    {
        foreach (TargetModel model in needsResetParentage)
        {
            model.ResetParentage(false);
        }

        needsResetParentage.Clear();

        BodyChunks.transform.position = new Vector3(0, -1000, 0);
    }

    public void OnDestroy()
    {
        // Releases this model's effects and drops it from the pending list, so
        // HandleBetweenWaveCleanup never touches a destroyed model.
        ClearParticleEffects();

        needsResetParentage.Remove(this);
    }

    public void Reset()
    {
        Reset(false);
    }

    /// <summary>
    /// Returns the model to its start state: costume, death fade, effects, chunk velocities,
    /// fall-apart coroutine, cut state, animation and renderers. With bIsDestruction the hierarchy
    /// is restored now, otherwise the model waits in needsResetParentage. Colliders end disabled
    /// until EnableColliders(true) is called.
    /// </summary>
    public void Reset(bool bIsDestruction)
    {
        this.ApplyDefaultCostume(true);

        deathColorFadeTimeCurrent = 0.0f;

        ClearParticleEffects();
        ResetBodyChunks();

        // The string form matches how FallAppartBtmUp starts the coroutine, which is what allows
        // it to be stopped by name.
        StopCoroutine("FallAppartBtmUpYield");
        isFallingApart = false;
        cutLeftHitBox = true;
        cutEndTime = 0.075f;

        cutCount = 0;
        isCutting = false;
        cutStartTime = 0.0f;
        cutVelocity = Vector2.zero;
        piecesToCut.clear();
        currentAnimation = null;
        bStopCurrentAnimation = false;

        StopAnimating();

        this.SetRenderersEnabled(true);

        // A restore now drops the model from the pending list through ResetParentage(true). A
        // deferred restore adds the model only once.
        if (bIsDestruction)
        {
            this.ResetParentage();
        }
        else
        {
            if (!needsResetParentage.Contains(this))
            {
                needsResetParentage.Add(this);
            }
        }

        // Clears every group request, so no animation resumes until PlayAnimation is called again.
        for (int i = 0; i < (int)TargetAnimGroupIDs.eNumTargetAnimGroups; ++i)
        {
            if (animationInfos[i] == null)
            {
                continue;
            }

            AnimInfo animInfo = animationInfos[i];
            animInfo.animIndex = -1;
            animInfo.isLooping = false;
        }

        this.EnableColliders(false);
    }

    /// <summary>
    /// Queues every part through AddCut, which can reject each one, then cuts what was queued with
    /// no ignore or force lists. Any queued part makes CutCurrentPiecesToCut build one segment of
    /// every part when no cut has happened yet.
    /// </summary>
    public void Cut(Vector3 vel, bool noRotate)
    {
        int modelPartsCount = modelParts.count();

        ModelPartInfo modelPartInfo = null;
        for (int i = 0; i < modelPartsCount; i++)
        {
            modelPartInfo = (ModelPartInfo)modelParts.objectAtIndex(i);
            if (modelPartInfo == null)
            {
                continue;
            }

            AddCut(modelPartInfo);
        }
        this.CutCurrentPiecesToCut(vel, noRotate, null, null);
    }

    private void Cut(MArray modelPartsToCut, Vector3 inCutVelocity, bool detachTogether, bool noRotate)
    {
        // Nothing happens once the cut limit is reached or the segment is empty.
        if (cutCount >= maxCutCount || modelPartsToCut.count() == 0)
        {
            return;
        }

        // The inherited motion comes from the rigidbody on the first part's root (a body chunk if
        // that part is already detached), or from the target's rigidbody when the root has none.
        Rigidbody cutRigidbody = ((ModelPartInfo)modelPartsToCut.objectAtIndex(0)).rootTx.gameObject.rigidbody;
        if (cutRigidbody == null)
        {
            cutRigidbody = this.target.Rigidbody_Ref;
        }

        Vector3 velocity = cutRigidbody.velocity;
        Vector3 angularVelocity = cutRigidbody.angularVelocity;

        ModelPartInfo modelPartInfo1 = null;
        ModelPartInfo modelPartInfo2 = null;

        // The CutEditorData object holds the force multiplier ranges. It is fetched from the
        // GameFactory here and handed back at the end.
        CutEditorData ced = (CutEditorData)GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eCutEditorData, "CutData01");
        // Speed is capped at 75. A cut velocity of (60, 80, 0) has magnitude 100 and is pushed
        // with 75. The push direction uses only x and y.
        float magnitude = Mathf.Clamp(inCutVelocity.magnitude, 0.0f, 75.0f);
        Vector3 dir = new Vector3(inCutVelocity.x, inCutVelocity.y, 0.0f).normalized;
        GameObject bodyChunk1 = null;
        GameObject bodyChunk2 = null;
        // A weapon that cannot cut only nudges the whole target, but the hit still counts toward
        // cutCount below.
        if (!Armory.Instance.CanCutTarget())
        {
            // For a non-cut (hit with the blunt or non-cutting part of a blade) we want to just apply a small force in the direction of the weapon.
            target.Rigidbody_Ref.AddForce(inCutVelocity.normalized * Armory.Instance.WeaponAdditiveForce());
        }
        else if (modelPartsToCut.count() == 1)
        {
            modelPartInfo1 = (ModelPartInfo)modelPartsToCut.objectAtIndex(0);
            bodyChunk1 = DetachPart(modelPartInfo1, velocity, angularVelocity);
            bodyChunk1.rigidbody.AddForce(dir * magnitude * ced.saberForceMultiplierMin, ForceMode.Impulse);
        }
        else
        {
            // DetachParts returns the two chunks and one representative part per chunk. The split
            // is abandoned if either chunk is missing.
            DetachParts(modelPartsToCut, detachTogether, velocity, angularVelocity, out bodyChunk1, out bodyChunk2, out modelPartInfo1, out modelPartInfo2);
            if (bodyChunk1 == null || bodyChunk2 == null)
            {
                return;
            }

            //Dice modelparts into seperate lists.
            MArray list1 = new MArray();
            MArray list2 = new MArray();
            ModelPartInfo info = null;

            // Sorts every part by which representative it shares a bone parent with, which tells
            // which chunk the part ended on. Parts matching neither are left out.
            for (int i = 0; i < modelParts.count(); i++)
            {
                info = (ModelPartInfo)modelParts.objectAtIndex(i);
                if (info.bone.parent == modelPartInfo1.bone.parent)
                {
                    list1.addObject( info );
                }
                else if (info.bone.parent == modelPartInfo2.bone.parent)
                {
                    list2.addObject( info );
                }
            }

            //Calculate averge center of list1 && list2

            Vector3 center1 = Vector3.zero;
            Vector3 center2 = Vector3.zero;

            for (int i = 0; i < list1.count(); i++)
            {
                info = (ModelPartInfo)list1.objectAtIndex(i);
                center1 += info.GetCenter();
            }

            if (list1.count() > 1)
            {
                center1 = center1 / list1.count();
            }

            for (int i = 0; i < list2.count(); i++)
            {
                info = (ModelPartInfo)list2.objectAtIndex(i);
                center2 += info.GetCenter();
            }

            if (list2.count() > 1)
            {
                center2 = center2 / list2.count();
            }

            // Turns both chunks so the line between them lines up with the cut. Example: with the
            // centres apart along +x, rotateTowards is (1,0,0) and rotateAround is (0,-1,0). A
            // downward cut gives 0 degrees and no turn. A cut along +x gives 90 degrees each way,
            // and the positive dot with rotateTowards makes it -90.
            if (!noRotate)
            {
                Vector3 rotateTowards = (center1 - center2).normalized; //We want to rotate how our cut values relate to the difference in the models.
                Vector3 rotateAround = new Vector3(rotateTowards.y, -rotateTowards.x, 0.0f); //This is the direction we want to rotate towards, because it is the direction that the cut will drive towards
                //Get the angle required to achieve the shortest amount of rotation possible for our sword, given the direction it's facing towards.
                float dotRightAngle = Vector3.Dot(new Vector3(inCutVelocity.x, inCutVelocity.y, 0.0f).normalized, rotateAround);
                float dotLeftAngle = Vector3.Dot(new Vector3(inCutVelocity.x, inCutVelocity.y, 0.0f).normalized, -rotateAround);

                dotRightAngle = Mathf.Acos(dotRightAngle);
                dotRightAngle = dotRightAngle * Mathf.Rad2Deg;

                dotLeftAngle = Mathf.Acos(dotLeftAngle);
                dotLeftAngle = dotLeftAngle * Mathf.Rad2Deg;

                // The smaller of the two angles wins. Its sign comes from whether the cut points
                // along or against rotateTowards.
                if (Mathf.Abs(dotRightAngle) > Mathf.Abs(dotLeftAngle))
                {
                    dotRightAngle = dotLeftAngle;
                    if (Vector3.Dot(new Vector3(inCutVelocity.x, inCutVelocity.y, 0.0f).normalized, -rotateTowards) > 0.0f)
                    {
                        dotRightAngle = -dotRightAngle;
                    }
                }
                else if (Vector3.Dot(new Vector3(inCutVelocity.x, inCutVelocity.y, 0.0f).normalized, rotateTowards) > 0.0f)
                {
                    dotRightAngle = -dotRightAngle;
                }

                // Both chunks turn by the same angle about the midpoint of their positions, each
                // around its own forward axis.
                Vector3 rotationPoint = (bodyChunk1.transform.position + bodyChunk2.transform.position) * 0.5f;

                bodyChunk1.transform.RotateAround(rotationPoint, bodyChunk1.transform.forward, dotRightAngle);
                bodyChunk2.transform.RotateAround(rotationPoint, bodyChunk2.transform.forward, dotRightAngle);
            }

            //Create split direction
            Vector3 launchDir = new Vector3(-inCutVelocity.y, inCutVelocity.x, 0.0f).normalized;
            
            if (launchDir.y < 0)
            {
                if (launchDir.x < 0)
                {
                    launchDir = new Vector3(-launchDir.x, -launchDir.y, 0);
                }
                else
                {
                    launchDir = new Vector3(launchDir.x, -launchDir.y, 0);
                }
            }

            // Projects each chunk's centre onto launchDir. When both are on the same side, proj1's
            // sign is set so that whichever centre lies further along launchDir is pushed along
            // it. Example: proj1 = 2 and proj2 = 5 make proj1 -2, so chunk 2 goes along launchDir
            // and chunk 1 against it.
            float proj1 = Vector3.Dot(launchDir, center1);
            float proj2 = Vector3.Dot(launchDir, center2);

            if (proj1 > 0 && proj2 > 0)
            {
                if (proj1 < proj2)
                {
                    proj1 = -proj1;
                }
            }
            else if (proj1 < 0 && proj2 < 0)
            {
                if (proj1 > proj2)
                {
                    proj1 = -proj1;
                }
            }

            // Each split draws fresh random multipliers from the CutEditorData ranges, so two
            // identical cuts do not fly apart the same way.
            float saberForceMultiplier = UnityEngine.Random.Range(ced.saberForceMultiplierMin, ced.saberForceMultiplierMax);
            float splitForceMultiplier = UnityEngine.Random.Range(ced.splitForceMultiplierMin, ced.splitForceMultiplierMax);
            float rotateForceMultiplier = UnityEngine.Random.Range(ced.rotationForceMultiplierMin, ced.rotationForceMultiplierMax);

            //Launch forces
            Vector3 torqueRotateAround = ((-Camera.main.transform.forward - dir) / 2.0f).normalized;
            bodyChunk1.rigidbody.AddForce(dir * magnitude * saberForceMultiplier, ForceMode.Impulse);
            bodyChunk2.rigidbody.AddForce(dir * magnitude * saberForceMultiplier, ForceMode.Impulse);
            float dotCameraRight = Vector3.Dot(new Vector3(inCutVelocity.x, inCutVelocity.y, 0.0f).normalized, Camera.main.transform.right.normalized);
            if (proj1 > 0.0f)
            {
                bodyChunk1.rigidbody.AddForce(launchDir * magnitude * splitForceMultiplier, ForceMode.Impulse);
                bodyChunk2.rigidbody.AddForce(-launchDir * magnitude * splitForceMultiplier, ForceMode.Impulse);
                bodyChunk1.rigidbody.AddTorque(torqueRotateAround * magnitude * (dotCameraRight < 0.0f ? 1.0f : -1.0f) * rotateForceMultiplier, ForceMode.Impulse);
                bodyChunk2.rigidbody.AddTorque(-torqueRotateAround * magnitude * (dotCameraRight < 0.0f ? 1.0f : -1.0f) * rotateForceMultiplier, ForceMode.Impulse);
            }
            else
            {
                bodyChunk1.rigidbody.AddForce(-launchDir * magnitude * splitForceMultiplier, ForceMode.Impulse);
                bodyChunk2.rigidbody.AddForce(launchDir * magnitude * splitForceMultiplier, ForceMode.Impulse);
                bodyChunk1.rigidbody.AddTorque(-torqueRotateAround * magnitude * (dotCameraRight < 0.0f ? 1.0f : -1.0f) * rotateForceMultiplier, ForceMode.Impulse);
                bodyChunk2.rigidbody.AddTorque(torqueRotateAround * magnitude * (dotCameraRight < 0.0f ? 1.0f : -1.0f) * rotateForceMultiplier, ForceMode.Impulse);
            }

            // Animation stops once the model has been split into chunks.
            StopAnimating();
        }

        cutCount++;
        // With maxCutCount at 1, the first cut that gets this far disables the part colliders, so
        // no further hits register.
        if (cutCount >= maxCutCount)
        {
            EnableColliders(false);
        }

        GameFactory.Instance.ReturnObject(ced, GameFactoryBaseObj.GameFactoryObjIDs.eCutEditorData, ced.Name);
    }

    /// <summary>
    /// Splits a segment of at least two parts into two chunks. Chunk 1 takes the first chosen part
    /// together with its root, so it keeps the rest of the body, and chunk 2 receives the cut-off
    /// parts. The out parts are the representatives Cut uses to sort parts by chunk.
    /// </summary>
    private void DetachParts(MArray modelPartsToCut, bool detachTogether, Vector3 velocity, Vector3 angularVelocity, out GameObject bodyChunkObj1, out GameObject bodyChunkObj2, out ModelPartInfo modelPartInfo1, out ModelPartInfo modelPartInfo2)
    {
        bodyChunkObj1 = null;
        bodyChunkObj2 = null;
        modelPartInfo1 = null;
        modelPartInfo2 = null;

        if (modelPartsToCut.count() <= 1)
        {
            Debug.Log("WARNING calling DetachParts on an array with only one or less parts. DO NOT DO THAT!");
            return;
        }

        modelPartInfo1 = (ModelPartInfo)modelPartsToCut.objectAtIndex(0);
        modelPartInfo2 = (ModelPartInfo)modelPartsToCut.objectAtIndex(1);

        // Detach-together mode. A part attached to the first representative at the same depth, or
        // failing that at any depth, is found to stand for what stays on chunk 1, and every part
        // in the segment moves together into a fresh chunk 2.
        if (detachTogether)
        {
            ModelPartInfo attachedInfo = null;
            ModelPartInfo parentInfo = null;
            for (int i = 0; i < modelParts.count(); i++)
            {
                attachedInfo = (ModelPartInfo)modelParts.objectAtIndex(i);
                if (parentInfo == null && attachedInfo.depth == modelPartInfo1.depth && attachedInfo != modelPartInfo1 && attachedInfo != modelPartInfo2 && isPartInfoAttachedWithPartInfo(modelPartInfo1, attachedInfo))
                {
                    parentInfo = attachedInfo;
                }
            }

            if (parentInfo == null)
            {
                for (int i = 0; i < modelParts.count(); i++)
                {
                    attachedInfo = (ModelPartInfo)modelParts.objectAtIndex(i);
                    if (parentInfo == null && attachedInfo != modelPartInfo1 && attachedInfo != modelPartInfo2 && isPartInfoAttachedWithPartInfo(modelPartInfo1, attachedInfo))
                    {
                        parentInfo = attachedInfo;
                    }
                }
            }

            // bTakeRoot moves the whole root into chunk 1, or reuses the root when it is already a
            // chunk. The segment's parts are then moved out of it into chunk 2.
            bodyChunkObj1 = DetachPart(modelPartInfo1, velocity, angularVelocity, true);
            bodyChunkObj2 = FindBodyChunkGameObject();
            bodyChunkObj2.rigidbody.isKinematic = false;
            bodyChunkObj2.rigidbody.velocity = velocity;
            bodyChunkObj2.rigidbody.angularVelocity = angularVelocity;

            if (parentInfo != null)
            {
                modelPartInfo1 = parentInfo;
            }

            bodyChunkObj2.transform.rotation = attachedInfo.bone.parent.rotation;

            for (int i = 0; i < modelPartsToCut.count(); ++i)
            {
                attachedInfo = (ModelPartInfo)modelPartsToCut.objectAtIndex(i);

                attachedInfo.bone.parent = bodyChunkObj2.transform;
                UpdatePartRoots(attachedInfo.bone, bodyChunkObj2.transform);
            }

            // Skinned meshes are split only after every bone has been moved, so each mesh is
            // matched against its final hierarchy.
            for (int i = 0; i < modelPartsToCut.count(); ++i)
            {
                DetachSkinnedMesh((ModelPartInfo)modelPartsToCut.objectAtIndex(i));
            }

            // Both chunks are moved onto the average centre of their parts, and their children are
            // shifted back so nothing moves on screen.
            this.CalculateCenterForBodyChunk(bodyChunkObj1.transform);
            this.CalculateCenterForBodyChunk(bodyChunkObj2.transform);
        }
        else if (modelPartsToCut.count() > 2)
        {
            int index = 0;
            ModelPartInfo partInfo = null;
            for (int i = 1; i < modelPartsToCut.count(); i++)
            {
                partInfo = (ModelPartInfo)modelPartsToCut.objectAtIndex(i);
                if (partInfo.depth < ((ModelPartInfo)modelPartsToCut.objectAtIndex(index)).depth)
                {
                    index = i;
                }
            }
            modelPartInfo1 = (ModelPartInfo)modelPartsToCut.objectAtIndex(index);

            bodyChunkObj1 = DetachPart(modelPartInfo1, velocity, angularVelocity, true);
            bodyChunkObj2 = FindBodyChunkGameObject();
            bodyChunkObj2.rigidbody.isKinematic = false;
            bodyChunkObj2.rigidbody.velocity = velocity;
            bodyChunkObj2.rigidbody.angularVelocity = angularVelocity;

            for (int i = 0; i < modelPartsToCut.count(); ++i)
            {
                partInfo = (ModelPartInfo)modelPartsToCut.objectAtIndex(i);
                if (partInfo == modelPartInfo1)
                {
                    continue;
                }
                partInfo.bone.parent = bodyChunkObj2.transform;
                UpdatePartRoots(partInfo.bone, bodyChunkObj2.transform);
                modelPartInfo2 = partInfo;
            }

            for (int i = 0; i < modelPartsToCut.count(); ++i)
            {
                DetachSkinnedMesh((ModelPartInfo)modelPartsToCut.objectAtIndex(i));
            }

            this.CalculateCenterForBodyChunk(bodyChunkObj1.transform);
            this.CalculateCenterForBodyChunk(bodyChunkObj2.transform);
        }
        else
        {
            // With exactly two parts, the shallower one goes with the root into chunk 1 and the
            // deeper one is detached on its own.
            if (modelPartInfo1.depth > modelPartInfo2.depth)
            {
                ModelPartInfo temp = modelPartInfo1;
                modelPartInfo1 = modelPartInfo2;
                modelPartInfo2 = temp;
            }

            bodyChunkObj1 = DetachPart(modelPartInfo1, velocity, angularVelocity, true);
            bodyChunkObj2 = DetachPart(modelPartInfo2, velocity, angularVelocity, false);
            // DetachPart hands back the existing chunk when the deeper part's bone already sits
            // directly in a chunk. If that is the same chunk as chunk 1, the deeper part is moved
            // into a fresh chunk by hand so the two halves separate.
            if (bodyChunkObj1 == bodyChunkObj2)
            {
                bodyChunkObj2 = FindBodyChunkGameObject();
                bodyChunkObj2.rigidbody.isKinematic = false;
                bodyChunkObj2.rigidbody.velocity = velocity;
                bodyChunkObj2.rigidbody.angularVelocity = angularVelocity;
                bodyChunkObj2.transform.position = modelPartInfo2.GetCenter();
                bodyChunkObj2.transform.rotation = modelPartInfo2.bone.parent.rotation;

                modelPartInfo2.bone.parent = bodyChunkObj2.transform;
                UpdatePartRoots(modelPartInfo2.bone, bodyChunkObj2.transform);

                DetachSkinnedMesh(modelPartInfo2);
            }
        }
    }

    private GameObject DetachPart(ModelPartInfo part, Vector3 velocity, Vector3 angularVelocity)
    {
        return this.DetachPart(part, velocity, angularVelocity, false);
    }

    /// <summary>
    /// Reuses a chunk when the part's bone already sits directly in one, or when bTakeRoot is set
    /// and the part's root is a chunk. Otherwise it takes a free chunk placed at the part's centre
    /// with its bone parent's rotation and moves the root or the bone into it. In both cases the
    /// chunk becomes non-kinematic with the given velocities.
    /// </summary>
    private GameObject DetachPart(ModelPartInfo part, Vector3 velocity, Vector3 angularVelocity, bool bTakeRoot)
    {
        GameObject bodyChunk1 = null;

        if (part.bone.parent.parent == BodyChunks.transform || (bTakeRoot && part.rootTx.parent == BodyChunks.transform))
        {
            bodyChunk1 = part.rootTx.gameObject;
        }
        else
        {
            bodyChunk1 = FindBodyChunkGameObject();
            bodyChunk1.transform.position = part.GetCenter();
            bodyChunk1.transform.rotation = part.bone.parent.rotation;

            Transform boneToParent = bTakeRoot ? part.rootTx : part.bone;

            // The model's own transform is not moved into a chunk. Instead the topmost ancestor
            // part is found, and the bones of the parts that are its bone's direct tagged children
            // are moved, with the chunk placed at that top part's centre.
            if (boneToParent == gameObject.transform)
            {
                ModelPartInfo next = part;
                while (next.parentPart != null)
                {
                    next = next.parentPart;
                }

                Transform rootBone = next.bone;

                bodyChunk1.transform.position = next.GetCenter();
                bodyChunk1.transform.rotation = next.bone.parent.rotation;

                List<ModelPartInfo> parts = new List<ModelPartInfo>();
                foreach (Transform child in rootBone)
                {
                    if (!child.CompareTag(kModelPartTag))
                    {
                        continue;
                    }

                    for (int i = 0; i < modelParts.count(); ++i)
                    {
                        ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);
                        if (info.gameObject == child.gameObject)
                        {
                            parts.Add(info);
                            break;
                        }
                    }
                }

                foreach (ModelPartInfo info in parts)
                {
                    info.bone.parent = bodyChunk1.transform;
                    UpdatePartRoots(info.bone, bodyChunk1.transform);
                }
            }
            else
            {
                boneToParent.parent = bodyChunk1.transform;

                // Every part whose object lies under the moved transform now reports the chunk as
                // its root.
                UpdatePartRoots(boneToParent, bodyChunk1.transform);
            }

            // A root move leaves mesh splitting to the caller (DetachParts does it after all
            // moves), and a single-part move splits the mesh here.
            if (!bTakeRoot)
            {
                DetachSkinnedMesh(part);
            }
        }

        bodyChunk1.rigidbody.isKinematic = false;
        bodyChunk1.rigidbody.velocity = velocity;
        bodyChunk1.rigidbody.angularVelocity = angularVelocity;
        return bodyChunk1;
    }

    /// <summary>
    /// Moves the chunk onto the average centre of the parts it holds, counting parts whose bone is
    /// a direct child or whose root is the chunk, and shifts its children by the opposite amount. A
    /// chunk at (0,0,0) with an average of (1,2,0) moves to (1,2,0) while each child moves by
    /// (-1,-2,0), so nothing shifts on screen.
    /// </summary>
    private void CalculateCenterForBodyChunk(Transform bodyChunk)
    {
        Vector3 averageWorldCenter = Vector3.zero;
        int count = 0;
        for (int i = 0, modelPartsCount = modelParts.count(); i < modelPartsCount; i++)
        {
            ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);
            if (info.bone.parent == bodyChunk || info.rootTx == bodyChunk)
            {
                averageWorldCenter += info.GetCenter();
                count++;
            }
        }

        if (count == 0)
        {
            return;
        }

        if (count > 1)
        {
            averageWorldCenter /= count;
        }

        if (bodyChunk.transform.position == averageWorldCenter)
        {
            return;
        }

        Vector3 delta = averageWorldCenter - bodyChunk.transform.position;

        bodyChunk.position = averageWorldCenter;
        foreach (Transform child in bodyChunk)
        {
            child.position = child.position - delta;
        }
    }

    /// <summary>
    /// Picks where to show sparks for a cut between two parts. When only one part has its joint
    /// spark, that spark is used and the same-named spark is looked up on the other part. When both
    /// or neither have one, the deeper part's joint spark is used (part 2 on equal depth). A single
    /// part uses its own joint spark.
    /// </summary>
    private void DoCutPfx(ModelPartInfo modelPartInfo1, ModelPartInfo modelPartInfo2)
    {
        if (modelPartInfo1 == null && modelPartInfo2 == null)
        {
            return;
        }

        Transform sparkTx = null;
        Transform sparkTx1 = null;
        Transform sparkTx2 = null;

        if (modelPartInfo1 != null && modelPartInfo2 != null)
        {
            if (modelPartInfo1.sparkForThisJoint == null && modelPartInfo2.sparkForThisJoint != null)
            {
                sparkTx2 = modelPartInfo2.sparkForThisJoint;
                sparkTx1 = modelPartInfo1.FindSparkWithName(sparkTx2.name);
            }
            else if (modelPartInfo2.sparkForThisJoint == null && modelPartInfo1.sparkForThisJoint != null)
            {
                sparkTx1 = modelPartInfo1.sparkForThisJoint;
                sparkTx2 = modelPartInfo2.FindSparkWithName(sparkTx1.name);
            }
            else if (modelPartInfo1.depth <= modelPartInfo2.depth)
            {
                sparkTx2 = modelPartInfo2.sparkForThisJoint;
                if (sparkTx2 != null)
                {
                    sparkTx1 = modelPartInfo1.FindSparkWithName(sparkTx2.name);
                }
            }
            else
            {
                sparkTx1 = modelPartInfo1.sparkForThisJoint;
                if (sparkTx1 != null)
                {
                    sparkTx2 = modelPartInfo2.FindSparkWithName(sparkTx1.name);
                }
            }
        }
        else
        {
            if (modelPartInfo1 != null && modelPartInfo1.sparkForThisJoint != null)
            {
                sparkTx1 = modelPartInfo1.sparkForThisJoint;
            }

            if (modelPartInfo2 != null && modelPartInfo2.sparkForThisJoint)
            {
                sparkTx2 = modelPartInfo2.sparkForThisJoint;
            }
        }

        // A living boss shows no spark effects, but one spark transform is kept so the impact
        // flash below can still be placed.
        if (target.isBoss && !target.IsDead())
        {
            sparkTx = sparkTx2 != null ? sparkTx2 : sparkTx1;
            sparkTx1 = null;
            sparkTx2 = null;
        }

        if (sparkTx1 != null)
        {
            DoSparkPfx(sparkTx1);
            sparkTx = sparkTx1;
        }

        if (sparkTx2 != null)
        {
            DoSparkPfx(sparkTx2);
            sparkTx = sparkTx2;
        }

        // The flash appears only when a spark was found and this is at most the first cut.
        if (sparkTx == null || cutCount > 1)
        {
            return;
        }

        // No longer exploding the Bomb
        bool BombData = true;

        // only play burst on death
        if (BombData == false && target.IsDead())
        {
            ParticleEffectFactoryInterface.Instance.InstantiatePfx(explosionPrefabIDX, sparkTx, explosionSoundName);
        }

        // The flash keeps its own z and takes only x and y from the spark.
        GameObject impactFlash = ParticleEffectFactoryInterface.Instance.InstantiatePfx(impactFlashID);
        if (impactFlash != null)
        {
            impactFlash.transform.position = new Vector3(sparkTx.position.x, sparkTx.position.y, impactFlash.transform.position.z);
        }
    }

    /// <summary>
    /// Skipped when no spark effect name has been set. The spawned effect is parented to the spark,
    /// emits once and is tracked so ClearParticleEffects can release it.
    /// </summary>
    private void DoSparkPfx(Transform sparkTx)
    {
        if (sparkPrefabName == null)
        {
            return;
        }

        GameObject pfxObj = ParticleEffectFactoryInterface.Instance.InstantiatePfx(sparkPrefabIDX);
        if (pfxObj != null)
        {
            pfxObj.transform.parent = sparkTx;
            pfxObj.transform.position = sparkTx.position;
            pfxObj.transform.rotation = sparkTx.rotation;
            pfxObj.GetComponent<ParticleEmitter>().Emit();

            particleEffects.addObject(pfxObj);
        }
    }

    /// <summary>
    /// Used only to read the current clip's length. Without a single Animation it returns the first
    /// part's Animation, or null when no part has one.
    /// </summary>
    private Animation GetAnimation()
    {
        if (theOneAnimation != null)
        {
            return theOneAnimation;
        }

        Animation anim = null;

        for (int i = 0; i < modelParts.count() && anim == null; ++i)
        {
            anim = ((ModelPartInfo)modelParts.objectAtIndex(i)).aanim;
        }

        return anim;
    }

    /// <summary>
    /// Rewinds and cross-fades to the current clip. The fade lasts 0.2 seconds or one fifth of the
    /// clip's real length, whichever is shorter, so a 0.5-second clip fades in 0.1 seconds and a
    /// 3-second clip in 0.2. The target hears the same fade time, once for each Animation that has
    /// clips.
    /// </summary>
    private void StartAnimating()
    {
        string animName = currentAnimation.animationName;

        if (theOneAnimation != null)
        {
            theOneAnimation.Rewind();

            theOneAnimation.CrossFade(animName, 0.2f > currentAnimation.length * 0.2f ? 0.2f * currentAnimation.length : 0.2f);
            target.CrossFadingToAnim((TargetAnimGroupIDs)currentAnimation.animGroupID, 0.2f > currentAnimation.length * 0.2f ? 0.2f * currentAnimation.length : 0.2f);
        }
        else
        {
            for (int i = 0; i < modelParts.count(); i++)
            {
                Animation anim = ((ModelPartInfo)modelParts.objectAtIndex(i)).aanim;
                if (anim != null && anim.GetClipCount() > 0)
                {
                    anim.Rewind();
                    anim.CrossFade(animName, 0.2f > currentAnimation.length * 0.2f ? 0.2f * currentAnimation.length : 0.2f);
                    target.CrossFadingToAnim((TargetAnimGroupIDs)currentAnimation.animGroupID, 0.2f > currentAnimation.length * 0.2f ? 0.2f * currentAnimation.length : 0.2f);
                }
            }
        }
    }

    /// <summary>
    /// Stops the single Animation, or every part's Animation in the multi-Animation layout.
    /// </summary>
    private void StopAnimating()
    {
        if (theOneAnimation != null)
        {
            theOneAnimation.Stop();
        }
        else
        {
            for (int i = 0; i < modelParts.count(); i++)
            {
                Animation anim = ((ModelPartInfo)modelParts.objectAtIndex(i)).aanim;
                if (anim != null)
                {
                    anim.Stop();
                }
            }
        }
    }

    /// <summary>
    /// All parts sharing partInfo's rootTx, partInfo itself included.
    /// </summary>
    private MArray FindPartInfosAttachedWithPartInfo(ModelPartInfo partInfo)
    {
        MArray partInfos = new MArray();

        for (int i = 0; i < modelParts.count(); i++)
        {
            if (this.isPartInfoAttachedWithPartInfo(partInfo, (ModelPartInfo)modelParts.objectAtIndex(i)))
            {
                partInfos.addObject((ModelPartInfo)modelParts.objectAtIndex(i));
            }
        }
        return partInfos;
    }

    /// <summary>
    /// Two parts count as attached when they share a root. Before any cut every part shares
    /// DefaultRootTx. After a cut only parts carried by the same chunk or root match.
    /// </summary>
    private bool isPartInfoAttachedWithPartInfo(ModelPartInfo partInfo1, ModelPartInfo partInfo2)
    {
        if (partInfo1 == null || partInfo2 == null)
        {
            return false;
        }

        return partInfo1.rootTx == partInfo2.rootTx;
    }

    /// <summary>
    /// Walks up from the child's object. A part is never its own child, and a null on either side
    /// gives false.
    /// </summary>
    private bool IsPartChildOfPart(ModelPartInfo parentInfo, ModelPartInfo childInfo)
    {
        if (parentInfo == null || childInfo == null)
        {
            return false;
        }

        if (parentInfo == childInfo)
        {
            return false;
        }

        for (Transform tx = childInfo.gameObject.transform; tx != null; tx = tx.parent)
        {
            if (tx == parentInfo.gameObject.transform)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first chunk in the pool with no children, reset to kinematic with zero
    /// velocities. When every chunk is in use, a new one is added to the pool.
    /// </summary>
    private GameObject FindBodyChunkGameObject()
    {
        foreach (Transform tx in BodyChunks.transform)
        {
            // if the body chunk has no children it means its ready to use
            if (tx.childCount == 0)
            {
                Rigidbody rigidbody = tx.gameObject.rigidbody;
                if (rigidbody != null)
                {
                    // We do this wacky destruction to ensure that the velocity and angular velocity get wiped on the engine level so we don't pay for it later and entire chapters are killed because the rigidbody keeps spinning from cuts.
                    rigidbody.isKinematic = false;
                    rigidbody.velocity = Vector3.zero;
                    rigidbody.angularVelocity = Vector3.zero;
                    rigidbody.isKinematic = true;
                }
                return tx.gameObject;
            }
        }

        GameObject bodyChunk = new GameObject("BodyChunk");
        InitBodyChunk(bodyChunk);

        return bodyChunk;
    }

    /// <summary>
    /// Chunks start kinematic until a detach turns physics on. Continuous dynamic collision
    /// detection is set for fast-moving pieces, and the chunk joins the pool on the Targets layer.
    /// </summary>
    private static void InitBodyChunk(GameObject chunk)
    {
        if (chunk == null)
        {
            return;
        }

        Rigidbody obj = chunk.AddComponent<Rigidbody>();
        obj.isKinematic = true;
        obj.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        chunk.transform.parent = BodyChunks.transform;
        chunk.layer = LayerMask.NameToLayer("Targets");
    }

    /// <summary>
    /// Zeroes the rigidbodies of chunks that some part's root still sits in. The parts stay in
    /// those chunks until ResetParentage moves them back.
    /// </summary>
    private void ResetBodyChunks()
    {
        for (int i = 0; i < modelParts.count(); i++)
        {
            ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);

            if (info.rootTx.parent != BodyChunks.transform)
            {
                continue;
            }

            Rigidbody rigidbody = info.rootTx.gameObject.rigidbody;
            if (rigidbody == null)
            {
                continue;
            }

            // We do this wacky destruction to ensure that the velocity and angular velocity get wiped on the engine level so we don't pay for it later and entire chapters are killed because the rigidbody keeps spinning from cuts.    
            rigidbody.isKinematic = false;
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.isKinematic = true;
        }
    }

    public void ResetParentage()
    {
        this.ResetParentage(true);
    }

    /// <summary>
    /// Restores the hierarchy recorded in Awake. Each part's root goes back to DefaultRootTx, the
    /// root transform is put back under its saved parent, skinned meshes get their original bone
    /// arrays with the dummy bones destroyed, and each bone returns to its saved parent and local
    /// pose. Emptying a chunk this way frees it in the pool.
    /// </summary>
    public void ResetParentage(bool bRemoveFromList)
    {
        if (parentages == null || modelParts == null)
        {
            return;
        }

        int modelPartsCount = modelParts.count();
        Parentage parentage = parentages[modelPartsCount];

        for (int i = 0; i < modelPartsCount; ++i)
        {
            ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);
            info.rootTx = this.DefaultRootTx;

            // Acts on the first part only. For later parts the root's parent already matches, so
            // it is not set again.
            if (parentage.parent != null && parentage.parent != info.rootTx.parent)
            {
                info.rootTx.parent = parentage.parent;
                info.rootTx.localPosition = parentage.localPosition;
                info.rootTx.localRotation = parentage.localRotation;
            }

            // reset any cut bones
            if (info.savedBones != null)
            {
                SkinnedMeshRenderer detachableSkinnedMesh = info.GetDetachableSkinnedMesh();
                if (detachableSkinnedMesh != null)
                {
                    foreach (Transform tx in detachableSkinnedMesh.bones)
                    {
                        if (tx.gameObject.name.EndsWith(kDummySuffix))
                        {
                            DestroyImmediate(tx.gameObject);
                        }
                    }
                    detachableSkinnedMesh.bones = info.savedBones;
                }

                info.savedBones = null;
            }

            Transform bone = info.bone;

            Parentage boneParentage = parentages[i];
            // Only bones whose parent changed are restored, so untouched parts keep any pose set
            // since Awake.
            if (bone.parent != boneParentage.parent)
            {
                bone.parent = boneParentage.parent;
                bone.localPosition = boneParentage.localPosition;
                bone.localRotation = boneParentage.localRotation;
            }
        }

        // HandleBetweenWaveCleanup passes false because it is enumerating the list at that moment.
        if (bRemoveFromList)
        {
            needsResetParentage.Remove(this);
        }
    }

    /// <summary>
    /// Gathers one AnimationState per clip name from the single Animation, or one per clip per part
    /// Animation. Entries can be null when a part lacks a clip, and the callers skip nulls.
    /// </summary>
    public MArray GetAnimationStatesForAnimation(TargetAnimGroupIDs targetAnimGroupID)
    {
        MArray animationStates = new MArray();

        if ((int)targetAnimGroupID < 0 || (int)targetAnimGroupID >= (int)TargetAnimGroupIDs.eNumTargetAnimGroups || animationInfos[(int)targetAnimGroupID] == null)
        {
            return animationStates;
        }

        AnimInfo animInfo = animationInfos[(int)targetAnimGroupID];
        for (int i = 0; i < animInfo.animNames.count(); i++)
        {
            string animationName = (string)animInfo.animNames.objectAtIndex(i);
            if (theOneAnimation != null)
            {
                animationStates.addObject(theOneAnimation[animationName]);
            }
            else
            {
                for (int j = 0; j < modelParts.count(); j++)
                {
                    Animation anim = ((ModelPartInfo)modelParts.objectAtIndex(j)).aanim;
                    if (anim != null)
                    {
                        animationStates.addObject(anim[animationName]);
                    }
                }
            }
        }
        return animationStates;
    }

    /// <summary>
    /// Same as above for the transition clips from one group to another. Empty or missing pairs
    /// give an empty list.
    /// </summary>
    public MArray GetAnimationStatesForTransition(TargetAnimGroupIDs fromAnimGroupID, TargetAnimGroupIDs toAnimGroupID)
    {
        MArray animationStates = new MArray();

        if ((int)fromAnimGroupID < 0 || (int)fromAnimGroupID >= (int)TargetAnimGroupIDs.eNumTargetAnimGroups || (int)toAnimGroupID < 0 || (int)toAnimGroupID >= (int)TargetAnimGroupIDs.eNumTargetAnimGroups)
        {
            return animationStates;
        }

        if (transitionAnimationNames[(int)fromAnimGroupID, (int)toAnimGroupID] == null)
        {
            return animationStates;
        }

        MArray transitionAnimations = transitionAnimationNames[(int)fromAnimGroupID, (int)toAnimGroupID];

        if (transitionAnimations.count() == 0)
        {
            return animationStates;
        }

        for (int i = 0; i < transitionAnimations.count(); i++)
        {
            string animationName = (string)transitionAnimations.objectAtIndex(i);
            if (theOneAnimation != null)
            {
                animationStates.addObject(theOneAnimation[animationName]);
            }
            else
            {
                for (int j = 0; j < modelParts.count(); j++)
                {
                    Animation anim = ((ModelPartInfo)modelParts.objectAtIndex(j)).aanim;
                    if (anim != null)
                    {
                        animationStates.addObject(anim[animationName]);
                    }
                }
            }
        }
        return animationStates;
    }

    /// <summary>
    /// Sets each clip's speed so it plays in time seconds: a 2-second clip with a time of 0.5 gets
    /// speed 4. A zero time is replaced by float.MinValue so no division by zero occurs.
    /// </summary>
    public void SetPlayTimeForAnimation(TargetAnimGroupIDs targetAnimGroupID, float time)
    {
        MArray animationStates = this.GetAnimationStatesForAnimation(targetAnimGroupID);
        for (int i = animationStates.count() - 1; i >= 0; i--)
        {
            AnimationState animState = (AnimationState)animationStates.objectAtIndex(i);
            if (animState == null)
            {
                continue;
            }

            animState.speed = animState.length / (time != 0.0f ? time : float.MinValue);
        }
    }

    /// <summary>
    /// Splits time between the transition and the group in proportion to their longest clips, then
    /// sets speeds to match. Example: a 1-second transition, a 3-second clip and a time of 2 give
    /// 0.5 and 1.5 seconds, so both play at speed 2.
    /// </summary>
    public void SetPlayTimeForAnimation(TargetAnimGroupIDs targetAnimGroupID, TargetAnimGroupIDs fromTargetAnimGroupID, float time)
    {
        MArray animStates = this.GetAnimationStatesForAnimation(targetAnimGroupID);
        MArray transStates = this.GetAnimationStatesForTransition(fromTargetAnimGroupID, targetAnimGroupID);

        AnimationState animState;
        float animLength = 0.0f;
        float transLength = 0.0f;

        for (int i = animStates.count() - 1; i >= 0; i--)
        {
            animState = (AnimationState)animStates.objectAtIndex(i);
            if (animState == null)
            {
                continue;
            }

            if (animLength < animState.length)
            {
                animLength = animState.length;
            }
        }

        for (int i = transStates.count() - 1; i >= 0; i--)
        {
            animState = (AnimationState)transStates.objectAtIndex(i);
            if (animState == null)
            {
                continue;
            }

            if (transLength < animState.length)
            {
                transLength = animState.length;
            }
        }

        // get the sum ratio
        float sum = transLength + animLength;
        transLength = (transLength / sum) * time;
        animLength = (animLength / sum) * time;

        for (int i = animStates.count() - 1; i >= 0; i--)
        {
            animState = (AnimationState)animStates.objectAtIndex(i);
            if (animState == null)
            {
                continue;
            }

            animState.speed = animState.length / (animLength != 0.0f ? animLength : float.MinValue);
        }

        for (int i = transStates.count() - 1; i >= 0; i--)
        {
            animState = (AnimationState)transStates.objectAtIndex(i);
            if (animState == null)
            {
                continue;
            }

            animState.speed = animState.length / (transLength != 0.0f ? transLength : float.MinValue);
        }
    }

    /// <summary>
    /// Friendly collision is turned off on every call, even when the cut is then rejected. The part
    /// is rejected at the cut limit, while falling apart, while invulnerable, or when it is not one
    /// of this model's parts.
    /// </summary>
    public void AddCut(ModelPartInfo modelPartInfo)
    {
        target.EnableFriendlyCollision(false);

        if (cutCount >= maxCutCount || modelPartInfo == null || isFallingApart || target.Invulnerable)
        {
            return;
        }

        // A living target with a hit box accepts a new cut only after the weapon has left the hit
        // box, unless a cut window is still open.
        if (hitBox != null && !target.IsDead() && !isCutting && !cutLeftHitBox)
        {
            return;
        }

        for (int i = 0; i < modelParts.count(); i++)
        {
            if ((ModelPartInfo)modelParts.objectAtIndex(i) == modelPartInfo)
            {
                break;
            }
            else if (i == modelParts.count() - 1)
            {
                return;
            }
        }

        piecesToCut.addObject(modelPartInfo);

        // For a living target with a hit box the window closes at once. Otherwise Update closes it
        // after cutEndTime.
        StartCut(hitBox != null && !target.IsDead());
    }

    private void StartCut()
    {
        StartCut(false);
    }

    /// <summary>
    /// Opens a cut window. It does nothing while one is already open, when the balloon has been
    /// killed, without a weapon, or when the weapon-target table blocks the cut or reports an
    /// error.
    /// </summary>
    private void StartCut(bool endCutInstantly)
    {
        if (isCutting || (target.balloon != null && target.balloon.GetBalloonIsKilled()))
        {
            return;
        }

        Weapon w = Armory.Instance.GetCurrentWeapon();
        if (w == null)
        {
            return;
        }

        WeaponTargetTable.PreCutReturnType retType = WeaponTargetTable.Instance.ExecutePreCut(target, w);
        if (retType == WeaponTargetTable.PreCutReturnType.eBlock || retType == WeaponTargetTable.PreCutReturnType.eError)
        {
            return;
        }

        cutLeftHitBox = false;
        isCutting = true;
        cutStartTime = Time.realtimeSinceStartup;
        cutVelocity = w.SaberInputSlashVelocity;
        Armory.Instance.DidCutTarget();

        if (endCutInstantly)
        {
            EndCut();
        }
    }

    /// <summary>
    /// Closes the window once and tells the weapon-target table. Without a weapon the window still
    /// closes but cutVelocity is left as it is.
    /// </summary>
    private void EndCut()
    {
        if (!isCutting)
        {
            return;
        }

        isCutting = false;

        Weapon w = Armory.Instance.GetCurrentWeapon();
        if (w == null)
        {
            return;
        }

        WeaponTargetTable.Instance.ExecuteEndCut(target, w);

        cutVelocity = Vector2.zero;
    }

    /// <summary>
    /// Turns the queued parts into segments and cuts each one. Forced transforms first pull every
    /// queued part under them into one segment, ignored transforms drop parts, and each remaining
    /// part gathers the parts attached to it. Then each segment is reduced to at most two parts to
    /// split, chosen by depth and by side of the cut.
    /// </summary>
    public void CutCurrentPiecesToCut(Vector3 inCutVelocity, bool noRotate, Transform[] ignoreParentChildren, Transform[] forceParentChildren)
    {
        MArray bodyPartSegments = new MArray();
        int modelPartsCount = modelParts.count();

        ModelPartInfo partInfo1, partInfo2;

        // Every part whose bone lies under a forced transform joins one segment and leaves the
        // queue. A group of one part is not kept.
        if (forceParentChildren != null)
        {
            for (int i = 0; i < forceParentChildren.Length; ++i)
            {
                if (forceParentChildren[i] == null)
                {
                    continue;
                }

                MArray parts = new MArray();
                for (int j = 0; j < modelPartsCount; ++j)
                {
                    partInfo1 = (ModelPartInfo)modelParts.objectAtIndex(j);
                    if (TargetModel.IsChild(forceParentChildren[i], partInfo1.bone))
                    {
                        for (int k = 0; k < piecesToCut.count(); ++k)
                        {
                            partInfo2 = (ModelPartInfo)piecesToCut.objectAtIndex(k);
                            if (partInfo1 == partInfo2)
                            {
                                piecesToCut.removeObjectAtIndex(k);
                                break;
                            }
                        }

                        parts.addObject(partInfo1);
                    }
                }
                if (parts.count() > 1)
                {
                    bodyPartSegments.addObject(parts);
                }
            }

            partInfo1 = null;
            partInfo2 = null;
        }

        while (piecesToCut.count() > 0)
        {
            partInfo1 = (ModelPartInfo)piecesToCut.objectAtIndex(0);

            // if we're supposed to ignore this bone and all its children and this is the "dummy" bone, check all the other bones that should also be cut. If there are others, add them to cut. If this is the only thing left, add all other bone parts attached, even though one or more are on the ignore list,
            // effectively removing the entire limb.
            if (ignoreParentChildren != null)
            {
                bool ignoreThisBone = false;
                for (int i = 0; i < ignoreParentChildren.Length; ++i)
                {
                    if (ignoreParentChildren[i] == null)
                    {
                        continue;
                    }
                    if (TargetModel.IsChild(ignoreParentChildren[i], partInfo1.bone))
                    {
                        ignoreThisBone = true;
                        break;
                    }
                }
                // An ignored part is dropped. If that empties both the queue and the segment list,
                // the first part attached to it that is not under an ignored transform is queued,
                // so the cut still removes something.
                if (ignoreThisBone)
                {
                    piecesToCut.removeObjectAtIndex(0);

                    // If this was the last bodypart we had to cut and we're out of arrays, add a random attached bone that is not in the ignore list to guarantee a cut.
                    if (piecesToCut.count() == 0 && bodyPartSegments.count() == 0)
                    {
                        for (int i = 0; i < modelParts.count(); ++i)
                        {
                            partInfo2 = (ModelPartInfo)modelParts.objectAtIndex(i);
                            if (partInfo1 == partInfo2)
                            {
                                continue;
                            }

                            if (this.isPartInfoAttachedWithPartInfo(partInfo1, partInfo2))
                            {
                                ignoreThisBone = false;
                                for (int j = 0; j < ignoreParentChildren.Length; ++j)
                                {
                                    if (ignoreParentChildren[j] == null)
                                    {
                                        continue;
                                    }
                                    if (TargetModel.IsChild(ignoreParentChildren[j], partInfo2.bone))
                                    {
                                        ignoreThisBone = true;
                                        break;
                                    }
                                }
                                if (!ignoreThisBone)
                                {
                                    piecesToCut.addObject(partInfo2);
                                    break;
                                }
                            }
                        }
                    }
                    continue;
                }
            }

            if (!noRotate)
            {
                // Turns the part's root to face away from the camera along its view axis while
                // keeping the root's up direction.
                partInfo1.rootTx.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, partInfo1.rootTx.up);
            }

            MArray partsAttached = new MArray();
            partsAttached.addObject(partInfo1);
            piecesToCut.removeObjectAtIndex(0);

            // The first cut always uses every part as one segment and discards the rest of the
            // queue.
            if (cutCount == 0)
            {
                piecesToCut.clear();
                partsAttached.clear();
                for (int j = 0; j < modelParts.count(); j++)
                {
                    partsAttached.addObject(modelParts.objectAtIndex(j));
                }
            }
            else
            {
                // On later cuts the segment also takes the parts that share this part's bone
                // parent, plus each queued part on the same root along with that part's siblings.
                // Taken parts leave the queue, and the indexes are adjusted after each removal.
                for (int i = 0; i < modelParts.count(); i++)
                {
                    partInfo2 = (ModelPartInfo)modelParts.objectAtIndex(i);
                    if (partInfo1 == partInfo2)
                    {
                        continue;
                    }
                    if (partInfo1.bone.parent == partInfo2.bone.parent)
                    {
                        partsAttached.addObject(partInfo2);

                        for (int k = 0; k < piecesToCut.count(); ++k)
                        {
                            if ((ModelPartInfo)piecesToCut.objectAtIndex(k) == partInfo2)
                            {
                                piecesToCut.removeObjectAtIndex(k);
                                break;
                            }
                        }
                    }

                }
                for (int i = 0; i < piecesToCut.count(); i++)
                {
                    partInfo2 = (ModelPartInfo)piecesToCut.objectAtIndex(i);
                    if (partInfo1 == partInfo2)
                    {
                        continue;
                    }
                    if (this.isPartInfoAttachedWithPartInfo(partInfo1, partInfo2))
                    {
                        partsAttached.addObject(partInfo2);
                        piecesToCut.removeObjectAtIndex(i);
                        --i;

                        for (int j = 0; j < modelParts.count(); j++)
                        {
                            ModelPartInfo partInfo3 = (ModelPartInfo)modelParts.objectAtIndex(j);
                            if (partInfo2 == partInfo3)
                            {
                                continue;
                            }

                            if (partInfo2.bone.parent == partInfo3.bone.parent)
                            {
                                partsAttached.addObject(partInfo3);

                                for (int k = 0; k < piecesToCut.count(); ++k)
                                {
                                    if ((ModelPartInfo)piecesToCut.objectAtIndex(k) == partInfo3)
                                    {
                                        piecesToCut.removeObjectAtIndex(k);
                                        if (i > k)
                                        {
                                            --i;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A lone part whose parent part is on the same root is paired with that parent, so the
            // segment has two parts to split.
            if (partsAttached.count() == 1 && partInfo1.parentPart != null && this.isPartInfoAttachedWithPartInfo(partInfo1, partInfo1.parentPart))
            {
                partsAttached.addObject(partInfo1.parentPart);
            }

            bodyPartSegments.addObject(partsAttached);
        }

        if (inCutVelocity.magnitude == 0f)
        {
            Debug.Log("Cut Vel Mag was 0 during a cut, this is a bug, fix it");
            // Each component is (random - 0.5) times a scale rf in [0, 100), so each lies within
            // ±rf/2. A zero rf is replaced by 1.
            float rf = 100f * UnityEngine.Random.value;
            if (rf == 0f) rf = 1f;
            float rx = (UnityEngine.Random.value - .5f) * rf;
            float ry = (UnityEngine.Random.value - .5f) * rf;
            float rz = (UnityEngine.Random.value - .5f) * rf;
            inCutVelocity = new Vector3(rx, ry, rz);
        }

        // For each segment, depth levels are scanned from 0, grouping each level's parts by shared
        // bone parent, until two parts are chosen. A lone group member is taken directly. After a
        // level has contributed, whole groups are taken. Otherwise the group is split by the cut
        // direction.
        bool[] detachTogether = new bool[bodyPartSegments.count()];
        for (int j = 0; j < bodyPartSegments.count(); j++)
        {
            // Contains the set that we're going to pick two bodyparts out of.
            MArray partsAttached = (MArray)bodyPartSegments.objectAtIndex(j);

            // Holders for the bodyparts we are going to detach from this list.
            ModelPartInfo partInfo = null;
            Transform boneParent = null;

            // Store our count.
            int partsAttachedCount = partsAttached.count();

            // Various holder arrays.
            int flatPartInfoList = 0;
            MArray tempPartInfoList = new MArray();
            MArray sortTempPartList = new MArray();
            MArray finalPartList = new MArray();
            
            // This value lets us know if we have fully cut a limb so when we get to one bone we only cut the ones attached to it.
            bool cutLimb = false;

            // Iterate over the depth of our tree, in vertical slices.
            for (int i = 0; i <= maxDepth; i++)
            {
                // Stops as soon as two parts have been chosen.
                if (finalPartList.count() >= 2)
                {
                    break;
                }

                // Run through our bodypart set.
                tempPartInfoList.clear();
                for (int index = 0; index < partsAttachedCount; ++index)
                {
                    // Get the bodypart part info.
                    partInfo = (ModelPartInfo)partsAttached.objectAtIndex(index);

                    // If the parts attached is our current depth, add it to our flat temp list.
                    if (partInfo.depth == i)
                    {
                        tempPartInfoList.addObject(partInfo);
                    }
                }

                flatPartInfoList = tempPartInfoList.count();

                while (flatPartInfoList > 0 && finalPartList.count() < 2)
                {
                    sortTempPartList.clear();
                    // Get the bone of the first component in the flatlist.
                    boneParent = ((ModelPartInfo)tempPartInfoList.objectAtIndex(0)).bone.parent;

                    // Iterate over the allocated temp cut list.
                    for (int partIndex = 0; partIndex < flatPartInfoList; ++partIndex)
                    {
                        // Add the first index, and any other index that shares it's root bone parent.
                        if (((ModelPartInfo)tempPartInfoList.objectAtIndex(partIndex)).bone.parent == boneParent)
                        {
                            sortTempPartList.addObject(tempPartInfoList.objectAtIndex(partIndex));
                            tempPartInfoList.removeObjectAtIndex(partIndex);
                            flatPartInfoList--;
                            partIndex--;
                        }
                    }

                    // We only found one bodypart above us to cut out, so use that as the tops.
                    if (sortTempPartList.count() == 1)
                    {
                        finalPartList.addObject(sortTempPartList.objectAtIndex(0));
                        detachTogether[j] = false;
                    }
                    else if (cutLimb) //We have already detected a cut above us, so this is the second half, don't do extra logic crunching and cut these two selected parts.
                    {
                        for (int index = 0; index < sortTempPartList.count(); ++index)
                        {
                            finalPartList.addObject(sortTempPartList.objectAtIndex(index));
                        }
                        detachTogether[j] = false;
                    }
                    else //We found what seems like two unattached bodyparts, but haven't moved into a downward sequence yet. Check the best two parts to bisect based on head we want to let go.
                    {
                        //Coordinate averaging
                        finalPartList.clear();
                        int num_temp_parts = sortTempPartList.count();
                        Vector3 center = Vector3.zero;
                        for (int index = 0; index < num_temp_parts; ++index)
                        {
                            ModelPartInfo tempPart = (ModelPartInfo)sortTempPartList.objectAtIndex(index);
                            center += tempPart.GetCenter();
                        }
                        center /= num_temp_parts;
                        //Fastest cut
                        if (num_temp_parts == 2)
                        {
                            finalPartList.addObject(sortTempPartList.objectAtIndex(0));
                            finalPartList.addObject(sortTempPartList.objectAtIndex(1));
                            break;
                        }
                        // Each part's offset from the group centre is measured against the normal
                        // of the cut. The smaller side is chosen, with the non-negative side on
                        // ties. If that side has one part, the part on the other side closest to
                        // the cut line is added. Example: dots [0.5, -0.2, -0.7, -0.1] choose part
                        // 0, then part 3 at -0.1.
                        Vector3 normal = new Vector3(inCutVelocity.y, -inCutVelocity.x, 0.0f).normalized;
                        float[] dotOnNormal = new float[num_temp_parts];
                        Vector3 direction;
                        int greaterThanCounter = 0;
                        for (int index = 0; index < num_temp_parts; ++index)
                        {
                            ModelPartInfo tempPart = (ModelPartInfo)sortTempPartList.objectAtIndex(index);
                            direction = tempPart.GetCenter() - center;
                            dotOnNormal[index] = Vector3.Dot(direction, normal);
                            if (dotOnNormal[index] >= 0)
                            {
                                ++greaterThanCounter;
                            }
                        }
                        bool sortTowardsGreaterThan = (greaterThanCounter <= (num_temp_parts - greaterThanCounter));
                        for (int index = 0; index < dotOnNormal.Length; ++index)
                        {
                            if ((sortTowardsGreaterThan && dotOnNormal[index] >= 0) || (!sortTowardsGreaterThan && dotOnNormal[index] < 0))
                            {
                                finalPartList.addObject(sortTempPartList.objectAtIndex(index));
                            }
                        }
                        if (finalPartList.count() == 1)
                        {
                            int best_index = -1;
                            if (sortTowardsGreaterThan)
                            {
                                for (int index = 0; index < dotOnNormal.Length; ++index)
                                {
                                    if (dotOnNormal[index] < 0)
                                    {
                                        if (best_index == -1 || dotOnNormal[index] > dotOnNormal[best_index])
                                        {
                                            best_index = index;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                for (int index = 0; index < dotOnNormal.Length; ++index)
                                {
                                    if (dotOnNormal[index] > 0)
                                    {
                                        if (best_index == -1 || dotOnNormal[index] < dotOnNormal[best_index])
                                        {
                                            best_index = index;
                                        }
                                    }
                                }
                            }
                            if (best_index != -1)
                            {
                                finalPartList.addObject(sortTempPartList.objectAtIndex(best_index));
                            }
                        }
                        // Marks this segment for detach-together, so DetachParts moves the chosen
                        // side out as one chunk.
                        detachTogether[j] = true;
                        break;
                    }
                }

                // Check our cut list, anything there?
                if (finalPartList.count() >= 1)
                {
                    cutLimb = true;
                }
            }

            // Move the now made finalpart list into this bodypart segment.
            partsAttached.clear();
            for (int fpIndex = 0; fpIndex < finalPartList.count(); ++fpIndex)
            {
                partsAttached.addObject(finalPartList.objectAtIndex(fpIndex));
            }
        }

        // A living boss whose dark flag differs from the game mode's keeps only the first segment.
        if (target.isBoss && !target.IsDead() && target.isDark != Game.Instance.gameMode.isDark)
        {
            while (bodyPartSegments.count() > 1)
            {
                bodyPartSegments.removeObjectAtIndex(1);
            }
        }

        // Cut returns at once once cutCount reaches maxCutCount, so with a limit of 1 only the
        // first segment is applied.
        for (int i = 0; i < bodyPartSegments.count(); ++i)
        {
            MArray partsAttached = (MArray)bodyPartSegments.objectAtIndex(i);
            Cut(partsAttached, inCutVelocity, detachTogether[i], noRotate);
        }

        piecesToCut.clear();
    }

    /// <summary>
    /// Sort the model parts from the bottom to the top. The structure is a table/graph and we're sorting <= O((n-1)(n-2)...(2)(1)).
    /// </summary>
    private MArray GetModelPartsSortedBtmUp()
    {
        // If you're confused on what's going on here, look at bubble sort (among others) and
        // apply it to this situation.

        // Get our count of model parts.
        int count = modelParts.count();

        // Fill our int array with size = count with reference values -- {0,1,2.. count -1}
        // We use this to store the sorted data because it's technically easier to shuffle an integer index
        // and protect the overall table/map from being corrupted by the sorting itself.
        int[] smallestToLargest = new int[count];

        // Variables to store object bodypart infos.
        ModelPartInfo modelPartInfoA = null, modelPartInfoB = null;

        // Whats the centerpoint of each bodypart? Store it here.
        Vector3 bonePosA = Vector3.zero, bonePosB = Vector3.zero;

        // Iterating values for the index of the loops. Default 0 (array start) unless otherwise stated.
        int outerIndex = 0, innerIndex = 0, temp = 0;

        // Fill the array with a default list. Already covered ^
        for (; outerIndex < count; ++outerIndex)
        {
            smallestToLargest[outerIndex] = outerIndex;
        }

        // Example: centre heights [3, 1, 2]. The first pass swaps 1 to the front, the second swaps
        // 2 ahead of 3, giving [1, 2, 3], lowest first.
        for (outerIndex = 0; outerIndex < count; ++outerIndex)
        {
            // Get our object information for an entry in our table.
            modelPartInfoA = (ModelPartInfo)modelParts.objectAtIndex(smallestToLargest[outerIndex]);

            // Get the center of this. Because our collider, and consequently mesh can be offset from their root & parent positions in the bone.
            bonePosA = modelPartInfoA.GetCenter();

            // Iterate over everything after this in the table.
            // (two cursors sort algorithm -- N^2 at most)
            for (innerIndex = outerIndex + 1; innerIndex < count; ++innerIndex)
            {
                // Get model info for this part.
                modelPartInfoB = (ModelPartInfo)modelParts.objectAtIndex(smallestToLargest[innerIndex]);

                // Get it's center point as well
                bonePosB = modelPartInfoB.GetCenter();

                // Check our Y (up/down) position. Our world space in the scene in 2d is (X, Y, and Z for depth will be -1 here)
                if (bonePosB.y < bonePosA.y) // If our current iterated index "B" is closer to the 0 post in the world (depending on your layout on the level its vertically a bit different for hips, and abdomen) then we want to sort it earlier in the list.
                {
                    // Swap out our values in the sorted integer table so that the "higher" part becomes our iterating cursor on the overall loop, so that it gets sorted lower.
                    temp = smallestToLargest[outerIndex];
                    smallestToLargest[outerIndex] = smallestToLargest[innerIndex];
                    smallestToLargest[innerIndex] = temp;

                    // Change our compared values so that the next one after us gets to work...
                    modelPartInfoA = modelPartInfoB;
                    bonePosA = bonePosB;
                }
            }
        }

        // Build aout ordered table for different model parts.
        MArray sortedModelParts = new MArray(count);

        // Iterate over our sort table of ints, add them in that order to the mark array.
        for (outerIndex = 0; outerIndex < count; ++outerIndex)
        {
            sortedModelParts.addObject(modelParts.objectAtIndex(smallestToLargest[outerIndex]));
        }

        // Returned sorted map.
        return sortedModelParts;
    }

    /// <summary>
    /// Let every part fall down.
    /// </summary>
    public void FallAppartBtmUp(string[] ignoreMeshNames)
    {
        // Don't want to do it twice
        if (isFallingApart)
        {
            return;
        }

        isFallingApart = true;

        // Unity builtin animation stops.
        StopAnimating();

        // Array sorted by height.
        MArray modelParts2Fall = GetModelPartsSortedBtmUp();

        // Get the parts count.
        int modelPartsCount = modelParts2Fall.count();

        // Increment cuts.. We're going to disassemble after all
        cutCount += modelPartsCount;

        // Disable all the colliders in this character
        EnableColliders(false);
        
        // Get a handle to parts information.
        ModelPartInfo info = null;

        target.Die();
        for (int i = 0; i < modelPartsCount; ++i)
        {
            info = (ModelPartInfo)modelParts2Fall.objectAtIndex(i);
            // Bone and root both become the target's parent transform, so parts hang in place
            // until the coroutine gives each one a chunk.
            info.bone.parent = info.rootTx = target.gameObject.transform.parent;
        }

        // Remove our skinned mesh renderers.
        for (int i = 0; i < modelPartsCount; ++i)
        {
            DetachSkinnedMesh((ModelPartInfo)modelParts2Fall.objectAtIndex(i));
        }

        // Removes every part whose object name is in the list, stepping the index back after each
        // removal so the next entry is not skipped.
        for (int j = 0; j < ignoreMeshNames.Length; j++)
        {
            for (int i = 0; i < modelPartsCount; i++)
            {
                info = (ModelPartInfo)modelParts2Fall.objectAtIndex(i);
                if (info.gameObject.name == ignoreMeshNames[j])
                {
                    modelParts2Fall.removeObjectAtIndex(i);
                    --modelPartsCount;
                    --i;
                }
            }
        }

        StartCoroutine("FallAppartBtmUpYield", modelParts2Fall);
    }

    /// <summary>
    /// This is a coroutine that spaces out our disassembly by 100ms (rather than doing it all at one time). It sets up the syntax for the disassembly.
    /// </summary>
    IEnumerator FallAppartBtmUpYield(MArray parts)
    {
        // Store our game object.
        GameObject bodyChunk = null;

        // Store our model parts.
        ModelPartInfo info = null;

        // Get our count.
        int modelPartsCount = parts.count();

        // For each part in the parts count, detach the parts by taking their bone and re-parenting them to a body chunk.
        for (int i = 0; i < modelPartsCount; ++i)
        {
            // With five parts the last chunk starts falling about 0.4 seconds after the first,
            // because each wait follows its part. Reset stops this coroutine by name.
            info = (ModelPartInfo)parts.objectAtIndex(i);

            bodyChunk = FindBodyChunkGameObject();

            // Get our rigidbody on the body chunk to enable motion on it.
            Rigidbody t_rigidbody = bodyChunk.rigidbody;
            t_rigidbody.isKinematic = false;

            // Zero out leftover velocities from animations velocities so they don't rocket off into space.
            t_rigidbody.velocity = Vector3.zero;
            t_rigidbody.angularVelocity = Vector3.zero;

            // Syntax the body chunk to the part's current position in the model.
            bodyChunk.transform.position = info.GetCenter();

            // Un-parent it, and make the body chunk it's parent.
            info.bone.parent = info.rootTx = bodyChunk.transform;

            // Space it out by a bit, doing it all at once isn't pleasing for the player to see.
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Uses ForceMode.Force with no upward modifier.
    /// </summary>
    public void ExplodeModel(float minExplosionForce, float maxExplosionForce, Vector3 explosionPosition, float explosionRadius)
    {
        this.ExplodeModel(minExplosionForce, maxExplosionForce, explosionPosition, explosionRadius, 0.0f, ForceMode.Force);
    }

    /// <summary>
    /// Puts every part in its own chunk, carrying the motion of the chunk it was in or of the
    /// target, with vertical velocity dropped. It then splits the skinned meshes, applies an
    /// explosion force, an outward push from the chunks' average position and a torque about the
    /// direction to the camera, spawns joint sparks and kills the target.
    /// </summary>
    public void ExplodeModel(float minExplosionForce, float maxExplosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
    {
        GameObject bodyChunk = null;
        ModelPartInfo info = null;
        Vector3 velocity = Vector3.zero;
        Vector3 angularVelocity = Vector3.zero;
        Vector3 averageWorldCenter = Vector3.zero;

        cutCount += modelParts.count();
        EnableColliders(false);
        StopAnimating();

        int partCount = modelParts.count();
        for (int i = 0; i < partCount; ++i)
        {
            info = (ModelPartInfo)modelParts.objectAtIndex(i);

            bodyChunk = null;

            velocity = this.target.Rigidbody_Ref.velocity;
            angularVelocity = this.target.Rigidbody_Ref.angularVelocity;
            Rigidbody bodyChunkRigidBody = null;
            // A part already in a chunk keeps that chunk's velocity, so earlier cut motion carries
            // into the explosion.
            if (IsChildOfBodyChunkTransform(info.gameObject, ref bodyChunk) && bodyChunk != null)
            {
                bodyChunkRigidBody = bodyChunk.rigidbody; 
                if (bodyChunkRigidBody != null)
                {
                    velocity = bodyChunkRigidBody.velocity;
                    angularVelocity = bodyChunkRigidBody.angularVelocity;
                }
            }

            bodyChunk = FindBodyChunkGameObject();
            bodyChunk.transform.position = info.bone.transform.position;
            info.bone.parent = info.rootTx = bodyChunk.transform;

            averageWorldCenter += bodyChunk.transform.position;

            bodyChunkRigidBody = bodyChunk.rigidbody;
            bodyChunkRigidBody.isKinematic = false;
            bodyChunkRigidBody.velocity = new Vector3(velocity.x, 0.0f, velocity.z);
            bodyChunkRigidBody.angularVelocity = angularVelocity;
        }

        for (int i = 0; i < partCount; ++i)
        {
            DetachSkinnedMesh((ModelPartInfo)modelParts.objectAtIndex(i));
        }

        // Chunks at (0,0,0) and (2,0,0) average to (1,0,0), so the outward pushes go along -x and
        // +x.
        averageWorldCenter = partCount > 0 ? averageWorldCenter / partCount : Vector3.zero;

        for (int i = 0; i < partCount; ++i)
        {
            info = (ModelPartInfo)modelParts.objectAtIndex(i);

            bodyChunk = null;

            if (IsChildOfBodyChunkTransform(info.gameObject, ref bodyChunk) && bodyChunk != null)
            {
                Rigidbody bodyChunkRigidBody = bodyChunk.rigidbody;
                if (bodyChunk.rigidbody != null)
                {
                    Vector3 camDir = (Camera.main.transform.position - bodyChunk.transform.position).normalized;
                    bodyChunkRigidBody.AddExplosionForce(UnityEngine.Random.Range(minExplosionForce, maxExplosionForce), explosionPosition, explosionRadius, upwardsModifier, mode);
                    bodyChunkRigidBody.AddForce((bodyChunk.transform.position - averageWorldCenter).normalized * UnityEngine.Random.Range(minExplosionForce, maxExplosionForce), mode);
                    bodyChunkRigidBody.AddTorque(camDir * UnityEngine.Random.Range(minExplosionForce, maxExplosionForce) * ((UnityEngine.Random.Range(0, 2) <= 1) ? 5f : -5f), mode);
                }
            }

            // Joint sparks are parented to the spark transform and tracked for
            // ClearParticleEffects, the same way as in DoSparkPfx.
            if (info.sparkForThisJoint != null)
            {
                GameObject pfxObj = ParticleEffectFactoryInterface.Instance.InstantiatePfx(sparkPrefabIDX);
                if (pfxObj)
                {
                    pfxObj.transform.parent = info.sparkForThisJoint;
                    pfxObj.transform.position = info.sparkForThisJoint.position;
                    pfxObj.transform.rotation = info.sparkForThisJoint.rotation;
                    pfxObj.GetComponent<ParticleEmitter>().Emit();

                    particleEffects.addObject(pfxObj);
                }
            }
        }

        this.target.Die();
    }

    /// <summary>
    /// Applies the costume named "Fire" without forcing (nothing happens if no costume has that
    /// name) and switches the target to its burning state.
    /// </summary>
    public void IgniteModel()
    {
        target.targetModel.ApplyCostume("Fire", false);
        target.SwitchState(Target.TargetStates.eBurning);
    }

    /// <summary>
    /// Every part whose object lies in the subtree of the moved transform, the moved part included,
    /// takes newRoot as its root.
    /// </summary>
    private void UpdatePartRoots(Transform parent, Transform newRoot)
    {
        int count = modelParts.count();
        for (int i = 0; i < count; ++i)
        {
            ModelPartInfo part = (ModelPartInfo)modelParts.objectAtIndex(i);
            if (TargetModel.IsChild(parent, part.gameObject.transform))
            {
                part.rootTx = newRoot;
            }
        }
    }

    /// <summary>
    /// In boss mode a renderer's bounds are tested against the game's camera planes. Otherwise
    /// Unity's isVisible flag is used. It returns true at the first renderer that passes.
    /// </summary>
    public bool isInFrustrum()
    {
        if (Game.Instance.gameMode != null && Game.Instance.gameMode.bossManager != null && Game.Instance.gameMode.bossManager.IsInBossMode)
        {
            ModelPartInfo info = null;
            Renderer renderer = null;
            for (int i = 0; i < modelParts.count(); i++)
            {
                info = (ModelPartInfo)modelParts.objectAtIndex(i);
                for (int j = 0; j < info.meshRenderers.count(); j++)
                {
                    renderer = (Renderer)info.meshRenderers.objectAtIndex(j);
                    if (GeometryUtility.TestPlanesAABB(Game.Instance.cameraPlanes, renderer.bounds))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        else
        {
            ModelPartInfo info = null;
            Renderer renderer = null;
            int modelPartsCount = modelParts.count();
            int meshRendererCount = 0;
            for (int i = 0; i < modelPartsCount; ++i)
            {
                info = (ModelPartInfo)modelParts.objectAtIndex(i);
                meshRendererCount = info.meshRenderers.count();

                for (int j = 0; j < meshRendererCount; ++j)
                {
                    renderer = (Renderer)info.meshRenderers.objectAtIndex(j);
                    if (renderer.isVisible)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Union of every part's bounds, starting from the first part's bounds so the origin is not
    /// included.
    /// </summary>
    public Bounds GetBounds()
    {
        Bounds myBounds = new Bounds();

        for (int i = 0; i < modelParts.count(); i++)
        {
            Bounds boundsTemp = ((ModelPartInfo)modelParts.objectAtIndex(i)).GetBounds();
            if (i == 0)
            {
                myBounds = boundsTemp;
            }
            else
            {
                myBounds.Encapsulate(boundsTemp.max);
                myBounds.Encapsulate(boundsTemp.min);
            }
        }

        return myBounds;
    }

    private static Shader kBombShader = null;
    private static float kBombRimPower = 2.0f;
    private static Color kBombColor = new Color(1.0f, 0.63529414f, 0.0f, 0.0f);
    
    /// <summary>
    /// Values applied to target shaders. UpdateRimShader changes them at run time for every model,
    /// since they are static.
    /// </summary>
    private static float kTargetShininess = 0.4f;
    private static float kTargetRimPower = 3.8f;
    private static float kTargetSpecWidth = 0.2f;

    public void SetupShaders()
    {
    }

    /// <summary>
    /// Changes the renderer's shared material, so every renderer using that material sees the new
    /// shader and values. It returns early when the shader name already matches.
    /// </summary>
    private void SetupShader(Renderer targetRenderer, Shader newShader)
    {
        if (targetRenderer == null)
        {
            return;
        }

        Material m = targetRenderer.sharedMaterial;
        if (m.shader.name == newShader.name)
        {
            return;
        }

        m.shader = newShader;
        if (newShader == kBombShader)
        {
            m.SetFloat("_RimPower", kBombRimPower);
            m.SetColor("_RimColor", kBombColor);
        }
        else
        {
            m.SetFloat("_Shininess", kTargetShininess);
            m.SetFloat("_RimPower", kTargetRimPower);
            m.SetFloat("_SpecWidth", kTargetSpecWidth);
        }
    }

    /// <summary>
    /// Only "_Shininess", "_RimPower" and "_SpecWidth" change a value. Any other name changes
    /// nothing, but SetupShaders is still called on every active target.
    /// </summary>
    public static void UpdateRimShader(string param, float newValue)
    {
        if (param == "_Shininess")
        {
            kTargetShininess = newValue;
        }
        if (param == "_RimPower")
        {
            kTargetRimPower = newValue;
        }
        if (param == "_SpecWidth")
        {
            kTargetSpecWidth = newValue;
        }

        List<Target> targets = GameFactory.Instance.activeTargets;
        foreach (Target t in targets)
        {
            t.targetModel.SetupShaders();

        }
    }

    /// <summary>
    /// Depth-first pre-order search over descendants only, since parent itself is not tested. The
    /// prefix limits which names can match but not where the search descends. The first name ending
    /// in childNameEnding is returned.
    /// </summary>
    public static Transform FindChildByNameEnding(Transform parent, string childNameEnding, string rootPrefix)
    {
        foreach (Transform child in parent)
        {
            if (string.IsNullOrEmpty(rootPrefix) || child.name.StartsWith(rootPrefix))
            {
                if (child.name.EndsWith(childNameEnding))
                {
                    return child;
                }
            }

            Transform childBone = FindChildByNameEnding(child, childNameEnding, rootPrefix);
            if (childBone != null)
            {
                return childBone;
            }
        }

        return null;
    }

    /// <summary>
    /// True when findChild is parent itself or any descendant. It searches the whole subtree, so
    /// the cost grows with the subtree's size.
    /// </summary>
    public static bool IsChild(Transform parent, Transform findChild)
    {
        if (parent == findChild)
        {
            return true;
        }

        foreach (Transform child in parent)
        {
            if (TargetModel.IsChild(child, findChild))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Splits skinned meshes so each one deforms only with bones that travel with it. The part's
    /// own mesh swaps bones outside its bone's subtree for dummies under its bone. Meshes of parts
    /// on other roots swap bones inside this part's subtree for dummies under their own bones.
    /// Returns false when the part has no detachable mesh, and then nothing changes.
    /// </summary>
    public bool DetachSkinnedMesh(ModelPartInfo info)
    {
        SkinnedMeshRenderer smr = info.GetDetachableSkinnedMesh();
        if (smr == null)
        {
            return false;
        }

        // Only the first detach saves the bone array, so ResetParentage restores the original
        // array even after several detaches.
        if (info.savedBones == null)
        {
            info.savedBones = smr.bones;
        }

        // Copy potential bones to dummy bones
        TargetModel.IsolateSkinnedMesh(smr, info.bone);

        for (int i = 0; i < modelParts.count(); ++i)
        {
            ModelPartInfo info1 = (ModelPartInfo)modelParts.objectAtIndex(i);
            if (info1.rootTx == info.rootTx)
            {
                continue;
            }

            smr = info1.GetDetachableSkinnedMesh();
            if (smr == null)
            {
                continue;
            }

            if (info1.savedBones == null)
            {
                info1.savedBones = smr.bones;
            }

            TargetModel.IsolateSkinnedMesh(smr, info.bone, info1.bone);
        }

        return true;
    }

	public static void IsolateSkinnedMesh(SkinnedMeshRenderer smr, Transform parentBone)
    {
		IsolateSkinnedMesh(smr, parentBone, null);
	}

	/// <summary>
	/// Without smrBone, bones outside parentBone's subtree are replaced by dummies under
	/// parentBone. With smrBone the test is inverted, and bones inside the subtree get dummies
	/// under smrBone. Each dummy copies the bone's current world pose, so the mesh keeps its
	/// present shape, and "spine" becomes "spine.dummy".
	/// </summary>
	public static void IsolateSkinnedMesh(SkinnedMeshRenderer smr, Transform parentBone, Transform smrBone)
    {
		Transform parent = smrBone == null ? parentBone : smrBone;
		
        Transform[] bones = smr.bones;
        for (int i = 0; i < bones.Length; ++i)
        {
            bool doMove = !IsChild(parentBone, bones[i]);
            if (smrBone != null)
            {
                doMove = !doMove;
            }

			if (doMove)
            {
                Transform dummyBone = new GameObject(bones[i].name + kDummySuffix).transform;
                dummyBone.parent = parent;
                dummyBone.position = bones[i].position;
                dummyBone.rotation = bones[i].rotation;

				bones[i] = dummyBone;
            }
        }
        // The edited array is assigned back, because changing the local array alone does not
        // change the mesh's bones.
        smr.bones = bones;
	}

    /// <summary>
    /// Squared distance from point c to segment a-b. Before a it is |ac|², past b it is |bc|²,
    /// otherwise |ac|² - e²/|ab|². Example: a (0,0), b (4,0), c (2,3) give e 8, f 16 and 13 - 4 =
    /// 9, a distance of 3. A zero-length segment takes the first branch.
    /// </summary>
    float SqDistPointSegment(Vector2 a, Vector2 b, Vector2 c)
    {
        Vector2 ab = b - a;
        Vector2 ac = c - a;
        Vector2 bc = c - b;
        float e = Vector2.Dot(ac, ab);

        if (e <= 0.0f)
        {
            return Vector2.Dot(ac, ac);
        }
        float f = Vector2.Dot(ab, ab);

        if (e >= f)
        {
            return Vector2.Dot(bc, bc);
        }
        return Vector2.Dot(ac, ac) - e * e / f;
    }

    public void SetRenderersEnabled(bool enabled)
    {
        int modelPartCount = modelParts.count();
        int meshRendererCount = 0;

        for (int i = 0; i < modelPartCount; ++i)
        {
            ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);
            if (info == null)
            {
                continue;
            }

            meshRendererCount = info.meshRenderers.count();
            for (int j = 0; j < meshRendererCount; ++j)
            {
                Renderer renderer = (Renderer)info.meshRenderers.objectAtIndex(j);
                if (renderer == null)
                {
                    continue;
                }

                renderer.enabled = enabled;
            }
        }
    }

    /// <summary>
    /// Applies the first costume whose name matches. No match, or a null name, changes nothing.
    /// </summary>
    public void ApplyCostume(string costumeName, bool forceUpdate)
    {
        if (costumeName == null)
        {
            return;
        }

        for (int i = 0, costumeCount = Costumes.Length; i < costumeCount; ++i)
        {
            if (Costumes[i].costumeName == costumeName)
            {
                ApplyTargetCostume(Costumes[i], forceUpdate);
                break;
            }
        }
    }

    public void ApplyTargetCostume(TargetCostume costume, bool forceUpdate)
    {
        this.ApplyTargetCostume(costume, forceUpdate, false);
    }

    /// <summary>
    /// The first call records, as the default material, the shared material of the first non-null
    /// renderer on the first part that does not ignore costumes. A null costume, or the current one
    /// without forceUpdate, returns after that step. Then the old costume's objects are removed,
    /// the new ones added, and the costume material set on every renderer of every part that does
    /// not ignore costumes.
    /// </summary>
    public void ApplyTargetCostume(TargetCostume costume, bool forceUpdate, bool skipReset)
    {
        int modelPartCount = modelParts.count();
        int meshRendererCount = 0;

        // set up the default costume if this is the first time we've been called
        if (defaultCostume.costumeMaterial == null)
        {
            for (int i = 0; i < modelPartCount; ++i)
            {
                ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);
                if (info == null || info.ignoreCostume)
                {
                    continue;
                }

                meshRendererCount = info.meshRenderers.count();
                for (int j = 0; j < meshRendererCount; ++j)
                {
                    Renderer renderer = (Renderer)info.meshRenderers.objectAtIndex(j);
                    if (renderer == null)
                    {
                        continue;
                    }

                    defaultCostume.costumeMaterial = renderer.sharedMaterial;
                    break;
                }
                break;
            }

            defaultCostume.Reset();
        }

        if (costume == null || (costume == currentCostume && !forceUpdate))
        {
            return;
        }

        // Update passes skipReset when it marks the costume dead, so the costume keeps the state
        // just set.
        if (!skipReset)
        {
            costume.Reset();
        }

        if (currentCostume != null)
        {
            currentCostume.RemoveCostumeObjects();
        }
        costume.ApplyCostumeObjects(gameObject);

        for (int i = 0; i < modelPartCount; ++i)
        {
            ModelPartInfo info = (ModelPartInfo)modelParts.objectAtIndex(i);
            if (info == null || info.ignoreCostume)
            {
                continue;
            }

            meshRendererCount = info.meshRenderers.count();
            for (int j = 0; j < meshRendererCount; ++j)
            {
                Renderer renderer = (Renderer)info.meshRenderers.objectAtIndex(j);
                if (renderer == null)
                {
                    continue;
                }

                renderer.material = costume.currentMaterial;
            }
        }

        currentCostume = costume;
    }

    public void ApplyDefaultCostume(bool forceUpdate)
    {
        ApplyTargetCostume(defaultCostume, forceUpdate);
    }

    /// <summary>
    /// Touches only the collider on each part's own object. Colliders that SetUpModelParts added to
    /// renderer objects below a part keep their current state.
    /// </summary>
    public void EnableColliders(bool enabled)
    {
        int modelsPartsCount = modelParts.count();
        ModelPartInfo info = null;

        Collider collider;
        for (int i = 0; i < modelsPartsCount; ++i)
        {
            info = (ModelPartInfo)modelParts.objectAtIndex(i);
            collider = info.gameObject.collider;
            if (collider != null)
            {
                collider.enabled = enabled;
            }
        }
    }
}
