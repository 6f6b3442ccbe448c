/*
 * Runs one thrown target through its life: waiting before launch, flight, hit reactions, cut
 * blocking, death, and being readied again for reuse. UpdateTarget, given a frame delta, first
 * runs the periodic frustum check and returns true when the target should be removed. It then
 * counts down pending child targets, picks the flight state from vertical velocity and turns the
 * transform to suit the trajectory type. SwitchState stops the old state's animation, starts the
 * new one and queues any child targets whose rule names the new state. FixedUpdate handles
 * bouncing off screen edges, extra gravity and the trigger pushes between friendly targets
 * recorded in the enemies map. SetTargetEditorData must come before Initialize, Launch and most
 * properties, since they read targetData without a null check.
 */
using System;
using System.Collections.Generic;
using MTools;
using UnityEngine;
using Random = UnityEngine.Random;

[AddComponentMenu("Game/Target/Base")]
public class Target : MonoBehaviour {
    /// <summary>
    /// Upper bound on the length of the impulse UpdateFriendlyCollision applies for one overlapping
    /// target in one physics step.
    /// </summary>
    private const float kMaxCollisionForce = 0.5f;

    /// <summary>
    /// A blocking pose. OneTimeLoad looks up blockRootName as a bone on the model, and
    /// TestCutBlocks checks the animData entries against the model's current animation.
    /// </summary>
    public class CutBlocker {
        public string blockRootName = string.Empty;
        public MArray animData = new MArray();

        /// <summary>
        /// A cut is blocked when animName is the current animation and one of three holds: the cut
        /// direction is zero, angleBounds is zero or less, or the cut lies more than angleBounds
        /// degrees from normal while the animation is between startPercent and endPercent.
        /// </summary>
        public class CutBlockerAnimData {
            public float angleBounds = 0f;
            public Vector2 normal = Vector2.zero;
            public float startPercent = 0f;
            public float endPercent = 1f;
            public string animName = string.Empty;
            /// <summary>
            /// HandleCutBlock copies this into the target's own timer. At zero or below, the cut
            /// still counts as blocked, but the target does not enter eBlocking.
            /// </summary>
            public float blockPenaltyTimer = 0.5f;
        }
    }

    /// <summary>
    /// An item granted by TriggerConsumables when the target enters eDead or eBurning. An ID of -1
    /// means the item has not been looked up yet. It is resolved by name the first time and then
    /// kept on this shared data object.
    /// </summary>
    public class ConsumableData {
        public enum Type {
            eAddToStash,
            eAddToTemp,
            eUseImmediate,
        }

        public Type type = Type.eUseImmediate;
        public string name = string.Empty;
        public int ID = -1;
        public int quantity = 0;
    }

    /// <summary>
    /// Rule for spawning child targets. The rule fires when the parent enters the state in state,
    /// and it takes one pooled target per entry in names. The delay is rolled between minDelay and
    /// maxDelay, the launch magnitude between minVelocity and maxVelocity, and the roll angle lies
    /// within half of angleSpread on either side. deathType decides what happens to the parent when
    /// a child launches.
    /// </summary>
    public class LaunchAdditionalTargets {
        public float minDelay = 0f;
        public float maxDelay = 0f;
        /// <summary>
        /// Overwritten by each AdditionalTargetToLaunch built from this rule. The rule object is
        /// shared, so every pending child of the rule reads the value rolled last.
        /// </summary>
        public float delay = 0f;
        public float minVelocity = 1f;
        public float maxVelocity = 1f;
        public float angleSpread = 0f;
        public float invulnerableTime = 0f;
        public string[] names = new string[0];
        public DeathType deathType = DeathType.eExplode;
        public TargetStates state = TargetStates.eDead;
    }

    /// <summary>
    /// Only eLaunching, ePeaking and eFalling are chosen from velocity in UpdateTarget. eBlocking
    /// holds until its penalty timer runs out. eBurning and eDead are never left by that velocity
    /// logic. eBossHit has no case in UpdateTarget's switch, so while in it the target gets no
    /// rotation updates and launchTime does not advance.
    /// </summary>
    public enum TargetStates {
        ePreLaunch,
        eLaunching,
        ePeaking,
        eFalling,
        eBossHit,
        eBlocking,
        eBurning,
        eDead,
    }

    /// <summary>
    /// How the parent's model goes away when one of its children launches. eNone leaves the parent
    /// alive.
    /// </summary>
    public enum DeathType {
        eExplode,
        eDissapear,
        eCut,
        eBurn,
        eNone,
    }

    /// <summary>
    /// Pairs a pooled child target with the rule that spawned it. currentDelay gathers scaled time
    /// until it passes launchData.delay. The child is then initialized, and from then on the
    /// parent's UpdateTarget drives it.
    /// </summary>
    private class AdditionalTargetToLaunch {
        public Target target;
        public LaunchAdditionalTargets launchData;
        public float currentDelay = 0f;

        public AdditionalTargetToLaunch(Target inTarget, LaunchAdditionalTargets inLaunchData) {
            target = inTarget;
            launchData = inLaunchData;
            currentDelay = 0f;
            launchData.delay = Random.Range(launchData.minDelay, launchData.maxDelay);
        }
    }

    /// <summary>
    /// Returns true when the caller should remove this target. It does nothing before launch and
    /// samples visibility at most once per 0.1 seconds of raw dt. A target is removed when it has
    /// been on screen and is now off, or when it is dead and off screen, even if it was never seen.
    /// Removal of a live target also posts an out-of-bounds event and may hurt the player.
    /// </summary>
    protected bool UpdateFrustomCheck(float dt, GameMode gameMode) {
        if (targetState != TargetStates.ePreLaunch) {
            frustumCheckTimer += dt;
            // We don't need to do the frustum check every frame.
            if (frustumCheckTimer >= 0.1f) {
                bool inFrustum = isInFrustum();
                bool removeTarget = false;

                // Once we're in the frustum, turn collision on
                // Keeps the score from getting spazzy when we launch the target towards the top of the screen
                // such that it wants to remove itself the frame after launched.
                if (hasReachedFrustum) {
                    if (!inFrustum) {
                        removeTarget = true;
                    } else {
                        // Reset the timeout period
                        Game.Instance.gameMode.targetsNotOnScreenTimer = 0f;
                    }
                }
                // Else if we haven't reached the frustum yet, then set that flag
                else if (inFrustum) {
                    // The first sighting turns on friendly collision. That call also clears any
                    // overlap records already held.
                    hasReachedFrustum = inFrustum;
                    EnableFriendlyCollision(true);
                }

                // Dead targets are removed once they leave the frustum
                if (IsDead()) {
                    if (!inFrustum) {
                        removeTarget = true;
                    }
                }

                frustumCheckTimer = 0;

                // If this target's time is up, then DIE!
                if (removeTarget) {
                    // Only do score removal in Play mode..
                    if (!IsDead() && ((object) gameMode != Game.Instance.secondaryWeaponGameMode) &&
                        !dontDoDamageOnMiss) {
                        // Signal that this target went out of bounds
                        StateMachine mainFsm = StateMachine.MainInstance();
                        SMEvent eventTargetReachedOutOfBounds = mainFsm.CreateEvent("target_reached_out_of_bounds", this);
                        mainFsm.PostEvent(eventTargetReachedOutOfBounds, null);

                        // If we're in VS Mode and this target has a dark flag that is 
                        // different than the current game mode, hurt the user.
                        if (!IsNeutral && (isDark != Game.Instance.gameMode.isDark)) {
                            // Only deal damage for missed attacks
                            // if it's a boss and it wasn't in boss mode when 
                            // it missed, or it's a normal character type then
                            // deal damage
                            if (!isBoss || !wasInBossMode) {
                                Game.Instance.RemoveHealth(AttackPoints);

                                TargetOffscreenEffect.StartEffect(transform_ref.position);

                                if (AttackEffectID != null) {
                                    ParticleEffectFactoryInterface.Instance.InstantiatePfx(AttackEffectID, AttackSound);
                                    AudioManager.Play(AttackSound, 0.85f);
                                }
                            }
                        }

                        // Bosses notify the boss manager on leaving the screen whatever their dark
                        // flag, as long as the side effects above were not skipped.
                        if (isBoss && Game.Instance.gameMode != null && Game.Instance.gameMode.bossManager != null) {
                            // Notify that we're dead
                            Game.Instance.gameMode.bossManager.BossReachedOutOfBounds(this);
                        }
                    }

                    // The caller gets true whether or not any side effects ran.
                    return true;
                }
            }
        }

        // False before launch, between sampling intervals, and while the target may stay.
        return false;
    }

    /// <summary>
    /// Record of one overlap with another target: the collider that entered, this target's velocity
    /// at that moment, and the push direction fixed once in SetupFriendlyCollision(Target). It is a
    /// struct, so any change must be written back into the dictionary.
    /// </summary>
    private struct CollisionData {
        public Collider collider;
        public Vector3 initialVelocity;
        public Vector3 forceDirection;

        public CollisionData(Collider c, Vector3 v) {
            collider = c;
            initialVelocity = v;
            forceDirection = Vector3.zero;
        }
    };
    /// <summary>
    /// One entry per other target, even if several of its colliders enter. It is cleared on every
    /// EnableFriendlyCollision call and read each FixedUpdate.
    /// </summary>
    private Dictionary<Target, CollisionData> enemies = new Dictionary<Target, CollisionData>();
    /// <summary>
    /// Upper clamp for the distance used in CalculateCollisionForce. It is replaced by the length
    /// of the model's bounds extents when the friendly collider is first built.
    /// </summary>
    private float radius = 0.23f;

    public bool HasReachedFrustum {
        get { return hasReachedFrustum; }
    }

    public float HitPoints {
        get { return hitPoints; }
    }

    public bool Invulnerable {
        get { return invulnerable; }
    }

    /// <summary>
    /// A time of zero or less leaves the current invulnerability untouched. UpdateTarget counts the
    /// time down with unscaled dt and clears the flag once it drops below zero.
    /// </summary>
    public void SetInvulnerableTime(float time) {
        if (time <= 0f) {
            return;
        }
        invulnerableTime = time;
        invulnerable = true;
    }

    /// <summary>
    /// Zeroing hitPoints makes IsDead true even if the state is already eDead. In that case
    /// SwitchState returns at once, so death effects do not repeat.
    /// </summary>
    public void Die() {
        hitPoints = 0f;
        SwitchState(TargetStates.eDead);
    }

    /// <summary>
    /// Time left in eBlocking before UpdateTarget returns to picking the state from velocity. It
    /// counts down with unscaled dt.
    /// </summary>
    private float blockPenaltyTimer = 0f;
    private string id;
    private Vector3 launchPos;
    private Quaternion launchRot;
    /// <summary>
    /// Initialize stores the raw magnitude and then scales it by 0.02 into the launch impulse.
    /// </summary>
    protected float launchMagnitude = 0f;
    /// <summary>
    /// Range in degrees for the random roll around the camera's forward axis applied in Initialize.
    /// </summary>
    private float minLaunchDOF = 0f;
    private float maxLaunchDOF = 0f;
    /// <summary>
    /// Compared with timeSinceStart, which only grows before launch and outside slow motion.
    /// </summary>
    protected float startDelay = 0f;
    protected float timeSinceStart = 0f; // Time since this target was created
    protected bool hasReachedFrustum = false;
    protected float frustumCheckTimer = 0f;

    // A random direction for RandomRotationTrajectory
    public Vector3 randomRotation = Vector3.zero;
    /// <summary>
    /// Extra acceleration added in FixedUpdate. A zero vector turns it off.
    /// </summary>
    public Vector3 gravityVector = Vector3.zero;

    /// <summary>
    /// Set from InitialHitPoints in Initialize and Reset. IsDead treats zero or less as dead.
    /// </summary>
    private float hitPoints;
    public float bossHitPenalty = 0;
    /// <summary>
    /// Suppresses the out-of-bounds event, the damage and the boss notice when this target leaves
    /// the screen alive. Reset clears it.
    /// </summary>
    public bool dontDoDamageOnMiss = false;

    /// <summary>
    /// Shared scene object, created by the first Awake, that every target is parented under.
    /// </summary>
    public static GameObject TargetsParent = null;

    [HideInInspector] public int WeaponTargetTableIndex = -1;

    /// <summary>
    /// Index-aligned with targetData.CutBlockers. A slot is null when its blocker has no root name,
    /// and the whole array stays null when the model or blockers are missing.
    /// </summary>
    private Transform[] blockTransforms = null;

    private bool invulnerable = false;
    private float invulnerableTime = 0f;

    /// <summary>
    /// Read without null checks by most properties and by Initialize, Reset, TriggerConsumables and
    /// the cut and child-spawn methods.
    /// </summary>
    private TargetEditorData targetData = null;

    public TargetStates targetState = TargetStates.ePreLaunch; // Initial state of this target

    public TargetModel targetModel;

    public bool isDark = false;
    public bool isBoss = false;
    /// <summary>
    /// Cleared on every Launch. While set, a boss that leaves the screen does not hurt the player.
    /// </summary>
    public bool wasInBossMode = false;
    /// <summary>
    /// Awake sets this to zero. If it is still zero at Initialize, hitPoints is zero and the target
    /// counts as dead from the start.
    /// </summary>
    public int InitialHitPoints = 0; // The initial health of this target
    public string AttackSound = "player_hurt";
    public TargetGlowImg glowImg = null;

    /// <summary>
    /// Last hit-reaction animation started by HandleCut, stopped before the next one starts.
    /// eNumTargetAnimGroups stands for none.
    /// </summary>
    private TargetModel.TargetAnimGroupIDs prevHitAnimID = TargetModel.TargetAnimGroupIDs.eNumTargetAnimGroups;


    public Target() {
    }

    public bool IsDead() {
        return hitPoints <= 0f;
    }

    /// <summary>
    /// False when there is no current game mode or the target is neutral. Otherwise true when its
    /// dark flag matches the mode's.
    /// </summary>
    public bool IsFriendly() {
        return !IsNeutral && Game.Instance.gameMode != null && (isDark == Game.Instance.gameMode.isDark);
    }

    /// <summary>
    /// Clears the overlap records on every call, even when the collider's state does not change.
    /// Mass becomes 4.5 with collision on and 5 with it off, but only for targets that have a
    /// friendly collider.
    /// </summary>
    public void EnableFriendlyCollision(bool bEnable) {
        enemies.Clear();
        if (friendlyCollider != null) {
            if (friendlyCollider.enabled != bEnable) {
                friendlyCollider.enabled = bEnable;
            }
            rigidbody.mass = (bEnable ? 4.5f : 5f);
        }
    }

    public void SetTargetEditorData(TargetEditorData data) {
        targetData = data;
    }

    /// <summary>
    /// These read straight through to targetData, so they throw if SetTargetEditorData has not been
    /// called.
    /// </summary>
    public bool IsNeutral {
        get { return targetData.IsNeutral; }
    }

    public bool IsUnique {
        get { return targetData.IsUnique; }
    }
    
    public bool FillGauge {
        get { return targetData.FillGauge; }
    }
    

    public bool IgnoredBySmartBomb {
        get { return targetData.IgnoredBySmartBomb; }
    }

    public int MinScorePoints {
        get { return targetData.MinScorePoints; }
    }

    public int ScorePoints {
        get { return targetData.ScorePoints; }
    }

    public int AttackPoints {
        get { return targetData.AttackPoints; }
    }
    
    public string VoiceSoundName {
        get { return targetData.VoiceSoundName; }
    }

    /// <summary>
    /// Audio source taken from AudioManager at launch and handed back on death or Reset.
    /// </summary>
    private AudioSource aliveSoundLoop;

    /// <summary>
    /// Does nothing if a loop is already held, there is no editor data, or the data names no sound.
    /// </summary>
    private void StartAliveSoundLoop() {
        if (aliveSoundLoop != null || targetData == null || String.IsNullOrEmpty(targetData.AliveSoundLoop)) return;
        aliveSoundLoop = AudioManager.Play(targetData.AliveSoundLoop, 0.0f, false);
        if (aliveSoundLoop) aliveSoundLoop.loop = true;
    }

    private void EndAliveSoundLoop() {
        if (aliveSoundLoop == null) return;
        AudioManager.ReturnAudioSource(aliveSoundLoop);
        aliveSoundLoop = null;
    }

    public ushort[][] mParticleEventArray;

    /// <summary>
    /// Cached in Awake so the per-frame code does not query the component each time.
    /// </summary>
    protected Transform transform_ref = null;
    protected Rigidbody rigidbody_ref = null;

    public Transform Transform_Ref {
        get { return transform_ref; }
    }

    public Rigidbody Rigidbody_Ref {
        get { return rigidbody_ref; }
    }

    public string ID {
        get { return id; }
        set { id = value; }
    }

    public TargetBalloon balloon = null;

    /// <summary>
    /// Screen edges the target bounces off once it has come fully inside them.
    /// </summary>
    TargetEditorData.ScreenSideBlocks checkSideBlocks = TargetEditorData.ScreenSideBlocks.None;
    /// <summary>
    /// Edges the hitbox has been fully inside since Initialize. Bits are only ever added until the
    /// next Initialize.
    /// </summary>
    TargetEditorData.ScreenSideBlocks hasEnteredSide = TargetEditorData.ScreenSideBlocks.None;
    /// <summary>
    /// Edges that let an off-screen target still count as visible while its hitbox crosses them.
    /// </summary>
    TargetEditorData.ScreenSideBlocks checkSidesAllowed = TargetEditorData.ScreenSideBlocks.None;
    /// <summary>
    /// Pending and launched child records. Launched entries stay in the list until Reset returns
    /// them to the pool.
    /// </summary>
    private MArray AdditionalTargetsLaunched = new MArray();

    public TargetEditorData.TrajectoryType trajectoryType = TargetEditorData.TrajectoryType.eCharacter;

    // Properties for a flight path launch
    public float flightPathTrajectoryStartTilt = 0f;
    public float flightPathTrajectoryEndTilt = 0f;
    /// <summary>
    /// Starts at flightPathTrajectoryStartTilt on launch and grows while peaking.
    /// </summary>
    private float currentTilt = 0f;

    public string AttackEffect = "";
    /// <summary>
    /// Built from AttackEffect in Awake, so changing AttackEffect afterwards has no effect here.
    /// </summary>
    public ParticleEffectID AttackEffectID;
    public bool ResetCurrentAttackEffect = false;

    /// <summary>
    /// The launch impulse vector. Sine-wave motion uses only its direction for the horizontal
    /// drift.
    /// </summary>
    private Vector3 launchDirection = Vector3.zero;
    /// <summary>
    /// Scaled time since Launch, used as the phase of the sine-wave height.
    /// </summary>
    private float launchTime = 0.0f; // Time since launch
    
    /// <summary>
    /// Trigger box on this object. It only exists for targets that were friendly when Initialize
    /// ran.
    /// </summary>
    private BoxCollider friendlyCollider = null;

    public static ParticleEffectID hazmatPopPFXID = new ParticleEffectID("hazmat_pop 2");

    /// <summary>
    /// Adds the rigidbody every target relies on and parents the target under the shared Targets
    /// object. Continuous dynamic detection is used for fast launches. Awake also zeroes the
    /// per-launch fields, so InitialHitPoints must be set after it.
    /// </summary>
    private void Awake() {
        if (TargetsParent == null) {
            TargetsParent = new GameObject("Targets");
        }

        AttackEffectID = new ParticleEffectID(AttackEffect);

        transform_ref = transform;
        rigidbody_ref = gameObject.AddComponent<Rigidbody>();
        rigidbody_ref.isKinematic = true; // Start waiting at PreLaunch
        rigidbody_ref.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        targetState = TargetStates.ePreLaunch;
        transform_ref.parent = TargetsParent.transform;


        gravityVector = Vector3.zero;
        InitialHitPoints = 0;
        hitPoints = bossHitPenalty = 0;
        wasInBossMode = false;

        checkSideBlocks = hasEnteredSide = checkSidesAllowed = TargetEditorData.ScreenSideBlocks.None;
        AdditionalTargetsLaunched = new MArray();
        blockPenaltyTimer = 0f;      
    }

    /// <summary>
    /// Warms the pool by fetching and at once returning one target per name in every spawn rule,
    /// then caches the blocker bones. Returns early with no editor data.
    /// </summary>
    public void OneTimeLoad() {
        if (targetData == null) {  
            return;
        }

        // Pre-load and pool any targets we might need to spawn based on our initial setup
        int numSpawned = targetData.AdditionalTargetsToLaunch.count();
        int numToSpawn = 0;

        LaunchAdditionalTargets data = null;
        MArray toReturnOnException = new MArray();
        for (int i = 0; i < numSpawned; i++) {
            data = (LaunchAdditionalTargets) targetData.AdditionalTargetsToLaunch.objectAtIndex(i);
            numToSpawn = data.names.Length;

            for (int j = 0; j < numToSpawn; j++) {
                Target target = (Target) GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eTarget, data.names[j]);

                if (target != null) {
                    toReturnOnException.addObject(target);
                }
            }

            for (int j = 0; j < numToSpawn; j++) {
                GameFactory.Instance.ReturnObject((Target) toReturnOnException.objectAtIndex(j), GameFactoryBaseObj.GameFactoryObjIDs.eTarget, data.names[j]);
            }

            // Cleared per rule so the next rule's fetched targets start at index zero.
            toReturnOnException.clear();
        }

        // Cache the blocker transforms
        // Doing this because the cut plane needs to have a normal with respect to model-space, cannot use local transform rotations since they differ across 
        // targets of the same type
        if (targetModel != null && targetData != null && targetData.CutBlockers.count() > 0) {
            int numCutblockers = targetData.CutBlockers.count();
            blockTransforms = new Transform[numCutblockers];
            CutBlocker currCutBlocker = null;

            for (int blockerIndex = 0; blockerIndex < numCutblockers; blockerIndex++) {
                currCutBlocker = (CutBlocker) targetData.CutBlockers.objectAtIndex(blockerIndex);
                if (!String.IsNullOrEmpty(currCutBlocker.blockRootName)) {
                    // The bone is searched for by name under the model's root transform.
                    blockTransforms[blockerIndex] = targetModel.FindBone(targetModel.gameObject.transform, currCutBlocker.blockRootName);
                }
                else {
                    blockTransforms[blockerIndex] = null;
                }
            }
        }
    }

    private void Start() {
        // Debug aid that draws the box colliders when the preference is on.
        if (UIPreferences.IsDrawCollision) {
            gameObject.AddComponent<DrawBoxColliders>();
        }
    }

    /// <summary>
    /// Order matters: the frustum check runs first, so a target marked for removal does no more
    /// work this frame. Child countdowns run next, even before launch. The state logic and child
    /// updates come last.
    /// </summary>
    public bool UpdateTarget(float dt, GameMode gameMode) {
        if (UpdateFrustomCheck(dt, gameMode)) {
            return true;
        }

        UpdateAdditionalTargetsToLaunch(dt);

        // Counted with unscaled dt, while launchTime uses scaled time.
        if (invulnerable) {
            invulnerableTime -= dt;
            if (invulnerableTime < 0f) {
                invulnerable = false;
            }
        }

        // Balloon targets are driven by their balloon once launched
        if (targetState != TargetStates.ePreLaunch && balloon != null) {
            // Returning here also skips updating launched children at the end of this method.
            balloon.UpdateBalloon(dt);
            return false;
        }

        switch (targetState) {
            case TargetStates.ePreLaunch:
                // The launch countdown is frozen during slow motion.
                if (Game.Instance.cutManager.forceGauge.IsInSlowMo) {
                    return false;
                }
                timeSinceStart += dt;
                // With startDelay 0.5 and dt 0.25, the target launches on the second update. If
                // Launch refuses because it is the last wave and the target is off screen, the
                // same test retries on every later update.
                if (timeSinceStart >= startDelay) {
                    Launch(gameMode);
                }
                break;

            case TargetStates.eLaunching:
            case TargetStates.ePeaking:
            case TargetStates.eFalling:
            case TargetStates.eBlocking:
            case TargetStates.eBurning:
            case TargetStates.eDead: {
                launchTime += dt * GameTime.timeScale;

                bool isPeaking = false;
                bool isRising = false;
                bool isFalling = false;
                // Dead and burning targets get no velocity class, so the switch below leaves them
                // in their state.
                if (targetState != TargetStates.eDead && targetState != TargetStates.eBurning) {
                    float verticalVelocity = rigidbody_ref.velocity.y;
                    // Only 0 < vy < 1 counts as peaking and only vy > 1 as rising. Exactly 1,
                    // exactly 0 and negative speeds all count as falling.
                    if (verticalVelocity < 1f && verticalVelocity > 0f) {
                        isPeaking = true;
                    } else if (verticalVelocity > 1f) {
                        isRising = true;
                    } else {
                        isFalling = true;
                    }
                }

                // While blocking, velocity-based switching waits for the penalty timer. With 0.5
                // and dt 0.1, that is about five updates.
                if (targetState == TargetStates.eBlocking) {
                    blockPenaltyTimer -= dt;
                }

                if (targetState != TargetStates.eBlocking || blockPenaltyTimer <= 0f) {
                    if (isFalling) {
                        SwitchState(TargetStates.eFalling);
                    } else if (isPeaking) {
                        SwitchState(TargetStates.ePeaking);
                    } else if (isRising) {
                        SwitchState(TargetStates.eLaunching);
                    }
                }

                // Character targets turn to face the camera at the peak. Otherwise they point
                // their up axis along the velocity, reversed when falling, and add a yaw of 30
                // degrees while rising or 90 while falling. The yaw is negated when moving toward
                // camera right. The slerp factor dt * timeScale * 2 closes about 3 percent of the
                // gap per 60 Hz frame.
                if (trajectoryType == TargetEditorData.TrajectoryType.eCharacter) {
                    if (isPeaking) {
                        Quaternion faceCamera = Quaternion.LookRotation(-Camera.main.transform.forward, Camera.main.transform.up);
                        transform_ref.rotation = Quaternion.Slerp(transform_ref.rotation, faceCamera, dt * GameTime.timeScale * 2f);
                    } else if (rigidbody_ref.velocity != Vector3.zero) {
                        Vector3 upDirection = rigidbody_ref.velocity;
                        float yaw = 30f;
                        if (targetState == TargetStates.eBurning) {
                            // Burning targets snap straight to this facing with no slerp, with
                            // their up axis tilted toward the horizontal velocity.
                            transform_ref.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, new Vector3(rigidbody_ref.velocity.x, 1f, rigidbody_ref.velocity.z));
                        } else {
                            if (isFalling) {
                                yaw = 90f;
                                upDirection = -upDirection;
                            }
                            if (Vector3.Dot(rigidbody_ref.velocity.normalized, Camera.main.transform.right.normalized) > 0f) {
                                yaw = -yaw;
                            }
                            Quaternion targetRotation = Quaternion.LookRotation(-Camera.main.transform.forward, upDirection);
                            targetRotation *= Quaternion.Euler(0f, yaw, 0f);
                            transform_ref.rotation = Quaternion.Slerp(transform_ref.rotation, targetRotation, dt * GameTime.timeScale * 2f);
                        }
                    }
                } else if (trajectoryType == TargetEditorData.TrajectoryType.eFlightPath) {
                    if (isPeaking) {
                        // Tilt grows at 100 degrees per scaled second and is capped at the end
                        // tilt. With start 0 and end 30, it reaches the cap after 0.3 seconds of
                        // peaking.
                        currentTilt += dt * GameTime.timeScale * 100f;
                        if (currentTilt > flightPathTrajectoryEndTilt) {
                            currentTilt = flightPathTrajectoryEndTilt;
                        }
                    }
                    if (rigidbody_ref.velocity != Vector3.zero) {
                        // Flight-path targets turn toward their velocity with world up, a little
                        // faster than character targets.
                        Quaternion flightRotation = Quaternion.LookRotation(rigidbody_ref.velocity, Vector3.up);
                        transform_ref.rotation = Quaternion.Slerp(transform_ref.rotation, flightRotation, dt * GameTime.timeScale * 2.5f);
                    }
                } else if (trajectoryType == TargetEditorData.TrajectoryType.eRandomRotation) {
                    // Rotate takes Euler angles, so the 125 degrees per scaled second are split
                    // over the axes in the normalized randomRotation.
                    transform_ref.Rotate(randomRotation * dt * GameTime.timeScale * 125f);
                } else if (trajectoryType == TargetEditorData.TrajectoryType.eSineWave) {
                    transform_ref.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
                    // Sine-wave targets are kinematic. They drift along the launch direction at
                    // sineWaveTrajectoryVel, and y is then set absolutely rather than offset from
                    // the launch height. With amplitude 2, frequency pi and launchTime 0.5, y is
                    // 2.
                    transform_ref.position += launchDirection.normalized * targetData.sineWaveTrajectoryVel * dt * GameTime.timeScale;
                    transform_ref.position = new Vector3(transform_ref.position.x, targetData.sineWaveTrajectoryAmp * Mathf.Sin(targetData.sineWaveTrajectoryFreq * launchTime), transform_ref.position.z);
                }
                break;
            }
        }

        int numLaunched = AdditionalTargetsLaunched.count();
        AdditionalTargetToLaunch launched = null;
        for (int i = 0; i < numLaunched; i++) {
            launched = (AdditionalTargetToLaunch) AdditionalTargetsLaunched.objectAtIndex(i);
            // Only children whose delay has passed are driven from here. Pending ones are advanced
            // by UpdateAdditionalTargetsToLaunch instead.
            if (launched.currentDelay > launched.launchData.delay) {
                launched.target.UpdateTarget(dt, gameMode);
            }
        }

        return false;
    }

    /// <summary>
    /// Does nothing when the state is unchanged. It stops the old state's animation and enters the
    /// new one. It ends by queueing child targets, so each real state change can spawn children.
    /// </summary>
    public void SwitchState(TargetStates newState) {
        if (newState == targetState) {
            return;
        }

        // Stays eIdle when leaving ePreLaunch, and feeds the peaking animation's blend below.
        TargetModel.TargetAnimGroupIDs prevAnimID = TargetModel.TargetAnimGroupIDs.eIdle;
        TargetStates prevState = targetState;

        // Leave the current state
        switch (targetState) {
            case TargetStates.ePreLaunch:
                break;
            case TargetStates.eLaunching:
                prevAnimID = TargetModel.TargetAnimGroupIDs.eLaunching;
                targetModel.StopAnimation(TargetModel.TargetAnimGroupIDs.eLaunching);
                break;
            case TargetStates.ePeaking:
                prevAnimID = TargetModel.TargetAnimGroupIDs.ePeaking;
                targetModel.StopAnimation(TargetModel.TargetAnimGroupIDs.ePeaking);
                if (newState == TargetStates.eFalling) {
                    // The tutorial trigger fires only on the change from peaking to falling.
                    ZombieTossTutorial.Instance.Trigger(ZombieTossTutorial.Instance.TargetStartedToFallTrigger);
                }
                break;
            case TargetStates.eFalling:
                prevAnimID = TargetModel.TargetAnimGroupIDs.eFalling;
                targetModel.StopAnimation(TargetModel.TargetAnimGroupIDs.eFalling);
                break;
            case TargetStates.eBurning:
                prevAnimID = TargetModel.TargetAnimGroupIDs.eBurning;
                targetModel.StopAnimation(TargetModel.TargetAnimGroupIDs.eBurning);
                break;
            case TargetStates.eBlocking:
                // Leaving eBlocking records it as the last hit animation, so the next HandleCut
                // reaction stops it. prevAnimID stays eIdle.
                prevHitAnimID = TargetModel.TargetAnimGroupIDs.eBlocking;
                targetModel.StopAnimation(TargetModel.TargetAnimGroupIDs.eBlocking);
                break;
            case TargetStates.eDead:
                prevAnimID = TargetModel.TargetAnimGroupIDs.eDead;
                targetModel.StopAnimation(TargetModel.TargetAnimGroupIDs.eDead);
                break;
            case TargetStates.eBossHit:
                prevAnimID = TargetModel.TargetAnimGroupIDs.eHitBase;
                targetModel.StopAnimation(TargetModel.TargetAnimGroupIDs.eHitBase);
                break;
        }

        targetState = newState;

        // Enter the new state
        switch (targetState) {
            case TargetStates.ePreLaunch:
                break;
            case TargetStates.eLaunching:
                // The toss sound plays only on the first launch, not when a falling target starts
                // rising again.
                if (prevState == TargetStates.ePreLaunch) {
                    AudioManager.Play("target_toss");
                }
                targetModel.PlayAnimation(TargetModel.TargetAnimGroupIDs.eLaunching, true);
                break;
            case TargetStates.ePeaking:
                // Time for gravity to bring the vertical speed to zero. With vy 0.5 and gravity
                // -9.81, that is about 0.051 seconds, and the peaking animation is timed to fit
                // it.
                float timeToPeak = -rigidbody_ref.velocity.y / Physics.gravity.y;
                targetModel.SetPlayTimeForAnimation(TargetModel.TargetAnimGroupIDs.ePeaking, prevAnimID, timeToPeak);
                targetModel.PlayAnimation(TargetModel.TargetAnimGroupIDs.ePeaking, false);
                break;
            case TargetStates.eFalling:
                targetModel.PlayAnimation(TargetModel.TargetAnimGroupIDs.eFalling, true);
                break;
            case TargetStates.eBurning:
                // Burning gives out consumables and notifies the balloon like death does, but
                // keeps the alive sound loop playing.
                targetModel.PlayAnimation(TargetModel.TargetAnimGroupIDs.eBurning, false);
                if (balloon != null) {
                    balloon.OnTargetDead();
                }
                TriggerConsumables();
                break;
            case TargetStates.eBlocking:
                targetModel.PlayAnimation(TargetModel.TargetAnimGroupIDs.eBlocking, true);
                break;
            case TargetStates.eDead:
                EndAliveSoundLoop();
                targetModel.PlayAnimation(TargetModel.TargetAnimGroupIDs.eDead, false);
                if (balloon != null) {
                    balloon.OnTargetDead();
                }
                TriggerConsumables();
                break;
            case TargetStates.eBossHit:
                targetModel.PlayAnimation(TargetModel.TargetAnimGroupIDs.eHitBase, true);
                prevHitAnimID = TargetModel.TargetAnimGroupIDs.eNumTargetAnimGroups;
                // A boss hit snaps the target to face the camera at once.
                transform_ref.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Camera.main.transform.up);
                break;
        }

        AdditionalTargetLaunchForStateChange(newState);
    }

    /// <summary>
    /// Must run on a pooled target before its start delay runs out. It places and rolls the target,
    /// restores hit points and copies the side-block setup. A raw magnitude of 500 becomes an
    /// impulse of 10 after the 0.02 scale.
    /// </summary>
    public void Initialize(Vector3 inLaunchPos, Quaternion inLaunchRot, float inLaunchMagnitude, float inMinLaunchDOF, float inMaxLaunchDOF, float inStartDelay) {
        launchPos = inLaunchPos;
        launchRot = inLaunchRot;
        launchMagnitude = inLaunchMagnitude;
        minLaunchDOF = inMinLaunchDOF;
        maxLaunchDOF = inMaxLaunchDOF;
        startDelay = inStartDelay;

        SetupFriendlyCollision();

        launchMagnitude *= 0.02f;
        transform_ref.position = launchPos;
        transform_ref.rotation = launchRot;
        // The roll angle is drawn from the inclusive range. Children get plus or minus half their
        // rule's angleSpread, so a spread of 30 gives -15 to 15 degrees.
        transform_ref.RotateAround(transform_ref.position, Camera.main.transform.forward, Random.Range(minLaunchDOF, maxLaunchDOF));

        timeSinceStart = 0f;
        rigidbody_ref.isKinematic = true;
        rigidbody_ref.drag = targetData.Drag;
        hitPoints = InitialHitPoints;

        // Without a hitbox, the target never bounces off screen edges and cannot count as visible
        // by crossing them.
        if (targetModel.hitBox == null) {
            checkSideBlocks = checkSidesAllowed = TargetEditorData.ScreenSideBlocks.None;
        } else {
            checkSideBlocks = targetData.ScreenSideBlockers;
            checkSidesAllowed = targetData.ScreenSidesAllowed;
        }
        hasEnteredSide = TargetEditorData.ScreenSideBlocks.None;

        if (balloon != null) {
            // Balloon targets receive the same launch vector to drive their own motion.
            balloon.InitLaunch(transform_ref.position, transform_ref.forward * launchMagnitude);
        }
    }

    protected void Launch(GameMode gameMode) {
        // Refuses to launch on the last wave while off screen, and whenever the target is not
        // waiting to launch.
        if ((gameMode.IsLastWave && !isInFrustum()) || targetState != TargetStates.ePreLaunch) {
            return;
        }

        launchTime = 0f;

        if (targetModel != null) {
            targetModel.EnableColliders(true);
            targetModel.PlayLoopingPFX(true);
        }

        if (balloon != null) {
            balloon.Launch();
        } else {
            // The body becomes dynamic and takes the whole launch as one impulse along its forward
            // axis.
            rigidbody_ref.isKinematic = false;
            launchDirection = transform_ref.forward * launchMagnitude;
            rigidbody_ref.AddForce(launchDirection, ForceMode.Impulse);

            switch (trajectoryType) {
                case TargetEditorData.TrajectoryType.eSineWave:
                    // Sine-wave targets drop back to kinematic at once and are moved by hand in
                    // UpdateTarget and FixedUpdate. launchDirection still keeps the heading.
                    rigidbody_ref.velocity = rigidbody_ref.angularVelocity = Vector3.zero;
                    rigidbody_ref.isKinematic = true;
                    transform_ref.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
                    break;

                case TargetEditorData.TrajectoryType.eFaceCamUpward:
                    transform_ref.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
                    break;

                case TargetEditorData.TrajectoryType.eRandomRotation:
                    if (targetData.randomRotationTrajectoryFaceCam) {
                        transform_ref.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
                        randomRotation = new Vector3(0f, 0f, Random.Range(0f, 1f)).normalized;
                    } else {
                        randomRotation = new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)).normalized;
                    }
                    break;

                case TargetEditorData.TrajectoryType.eFlightPath: {
                    transform_ref.rotation = Quaternion.LookRotation(transform_ref.forward, Vector3.up);
                    currentTilt = flightPathTrajectoryStartTilt;
                    Vector3 eulerAngles = transform_ref.rotation.eulerAngles;
                    // The tilt's sign depends on whether the target heads toward camera right or
                    // camera left.
                    if (Vector3.Dot(transform_ref.forward.normalized, Camera.main.transform.right.normalized) < 0f) {
                        transform_ref.rotation = Quaternion.Euler(eulerAngles.x, eulerAngles.y, currentTilt);
                    } else {
                        transform_ref.rotation = Quaternion.Euler(eulerAngles.x, eulerAngles.y, -currentTilt);
                    }
                    break;
                }

                case TargetEditorData.TrajectoryType.eCharacter: {
                    transform_ref.rotation = Quaternion.LookRotation(transform_ref.forward, transform_ref.forward);
                    // The starting yaw is 90 degrees, matching the falling pose in UpdateTarget,
                    // and it is negated when heading toward camera right.
                    float yaw = 90f;
                    if (Vector3.Dot(transform_ref.forward.normalized, Camera.main.transform.right.normalized) > 0f) {
                        yaw = -yaw;
                    }
                    Quaternion characterRotation = Quaternion.LookRotation(-Camera.main.transform.forward, transform_ref.forward);
                    characterRotation *= Quaternion.Euler(0f, yaw, 0f);
                    transform_ref.rotation = characterRotation;
                    break;
                }
            }
        }

        wasInBossMode = false;

        // Only friendly targets get a glow, and one already attached is reused.
        if (IsFriendly()) {
            if (glowImg == null) {
                glowImg = (TargetGlowImg) GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eTargetGlowImg, GameFactoryTargetGlowImgObj.prefabName);
            }
            if (glowImg != null) {
                glowImg.transform.parent = transform;
                glowImg.transform.position = transform.position;
                glowImg.gameObject.SetActiveRecursively(true);
                glowImg.SetIsDark(isDark);
            }
        }

        StartAliveSoundLoop();
        SwitchState(TargetStates.eLaunching);

        // A target launched on screen enables friendly collision at once. One launched off screen
        // waits for the frustum check to see it first.
        hasReachedFrustum = isInFrustum();
        EnableFriendlyCollision(hasReachedFrustum);
        frustumCheckTimer = 0f;

        if (targetModel != null) {
            targetModel.PlayAnimation(TargetModel.TargetAnimGroupIDs.eIdle, true);
        }

        // The voice plays for targets with the mode's dark flag and for bosses without it. A
        // non-boss of the other darkness stays silent.
        if ((isBoss && isDark != Game.Instance.gameMode.isDark) || isDark == Game.Instance.gameMode.isDark) {
            string voiceSound = VoiceSoundName;
            if (!String.IsNullOrEmpty(voiceSound)) {
                AudioManager.Play(voiceSound);
            }
        }
    }

    public void Reset() {
        Reset(false);
    }

    /// <summary>
    /// Puts the target back in ePreLaunch by direct assignment, not SwitchState, so no animations,
    /// consumables or child spawns fire. It also returns the glow and every child record to their
    /// pools.
    /// </summary>
    public void Reset(bool bIsDestruction) {
        if (balloon != null) {
            balloon.Reset();
        }

        invulnerable = false;
        invulnerableTime = 0f;
        dontDoDamageOnMiss = false;
        EndAliveSoundLoop();
        gravityVector = Vector3.zero;
        bossHitPenalty = 0f;
        blockPenaltyTimer = 0f;
        timeSinceStart = 0f;
        hasReachedFrustum = false;
        EnableFriendlyCollision(false);
        hitPoints = InitialHitPoints;
        targetState = TargetStates.ePreLaunch;

        if (rigidbody_ref != null) {
            // Velocities are zeroed while the body is dynamic, then it goes back to kinematic to
            // wait for the next launch. Mass and drag come from the editor data after
            // EnableFriendlyCollision has set its own mass.
            rigidbody_ref.isKinematic = false;
            rigidbody_ref.velocity = Vector3.zero;
            rigidbody_ref.angularVelocity = Vector3.zero;
            rigidbody_ref.isKinematic = true;
            rigidbody_ref.mass = targetData.Mass;
            rigidbody_ref.drag = targetData.Drag;
        }

        prevHitAnimID = TargetModel.TargetAnimGroupIDs.eNumTargetAnimGroups;

        if (targetModel != null) {
            targetModel.Reset(bIsDestruction);
            targetModel.StopAnimation(TargetModel.TargetAnimGroupIDs.eIdle);
            targetModel.PlayLoopingPFX(false);
        }

        if (glowImg != null) {
            GameFactory.Instance.ReturnObject(glowImg, GameFactoryBaseObj.GameFactoryObjIDs.eTargetGlowImg, GameFactoryTargetGlowImgObj.prefabName);
            glowImg = null;
        }

        // Return any additional targets we spawned to the pool
        int numLaunched = AdditionalTargetsLaunched.count();
        Target launchedTarget = null;
        for (int i = 0; i < numLaunched; i++) {
            launchedTarget = ((AdditionalTargetToLaunch) AdditionalTargetsLaunched.objectAtIndex(i)).target;
            // Each child goes back under its ID, so that ID must match the pool name it was
            // fetched with.
            GameFactory.Instance.ReturnObject(launchedTarget, GameFactoryBaseObj.GameFactoryObjIDs.eTarget, launchedTarget.ID);
        }
        AdditionalTargetsLaunched.clear();
    }

    /// <summary>
    /// Checks visibility in order: slow motion, balloon, model, launched children, and edges
    /// crossed that are allowed. During slow motion, any launched target that is not dead counts as
    /// visible.
    /// </summary>
    protected bool isInFrustum() {
        if (targetState != TargetStates.ePreLaunch && targetState != TargetStates.eDead && Game.Instance.cutManager.forceGauge.IsInSlowMo) {
            return true;
        }

        bool inFrustum = false;
        if (balloon != null) {
            inFrustum = balloon.isInFrustum();
        }
        if (!inFrustum && targetModel != null) {
            inFrustum = targetModel.isInFrustrum();
        }

        // A target counts as on screen while any of its launched targets are
        if (!inFrustum) {
            int numLaunched = AdditionalTargetsLaunched.count();
            AdditionalTargetToLaunch launched = null;
            for (int i = 0; i < numLaunched; i++) {
                launched = (AdditionalTargetToLaunch) AdditionalTargetsLaunched.objectAtIndex(i);
                // Children still waiting to launch are skipped, so only launched ones can keep the
                // parent on screen.
                if (launched.target.targetState != TargetStates.ePreLaunch) {
                    inFrustum = launched.target.isInFrustum();
                }
                if (inFrustum) {
                    break;
                }
            }
        }

        if (!inFrustum && targetModel.hitBox != null) {
            // Passing None only reads the edges, with no position correction. If Bottom is allowed
            // and the hitbox's lower edge is below the screen's, Bottom is missing from the result
            // and the target counts as visible.
            TargetEditorData.ScreenSideBlocks sidesEntered = GetSidesEntered(TargetEditorData.ScreenSideBlocks.None);
            if ((~sidesEntered & checkSidesAllowed) != TargetEditorData.ScreenSideBlocks.None) {
                inFrustum = true;
            }
        }

        return inFrustum;
    }

    /// <summary>
    /// Grants each consumable on the target's list. The first time an entry is seen, its name is
    /// turned into an ID.
    /// </summary>
    private void TriggerConsumables() {
        int numConsumables = targetData.Consumables.count();
        ConsumableData consumable = null;
        for (int i = 0; i < numConsumables; i++) {
            consumable = (ConsumableData) targetData.Consumables.objectAtIndex(i);
            if (consumable.ID < 0) {
                consumable.ID = Inventory.Instance.GetConsumableID(consumable.name);
            }

            if (consumable.type == ConsumableData.Type.eUseImmediate) {
                // An immediate item is added and then used. If the use fails, it is removed again,
                // so the inventory ends up unchanged.
                Inventory.Instance.AddConsumableQuantity(consumable.ID, 1, true);
                if (Inventory.Instance.UseConsumable(consumable.ID, 1, false, true)) {
                    GUIManager.Instance.ConsumableTargetCutAndUsed(consumable);
                } else {
                    Inventory.Instance.RemoveConsumableQuantity(consumable.ID, 1, false, true);
                }
            } else {
                // Stash and temp items both add the listed quantity. The third argument is true
                // only for eAddToTemp.
                Inventory.Instance.AddConsumableQuantity(consumable.ID, consumable.quantity, consumable.type == ConsumableData.Type.eAddToTemp);
            }
        }
    }

    private void HandleCutBlock(CutBlocker cutBlocker, int animDataIndex) {
        CutBlocker.CutBlockerAnimData animData = (CutBlocker.CutBlockerAnimData) cutBlocker.animData.objectAtIndex(animDataIndex);
        // Enters eBlocking only when the entry has a positive penalty and the model has a blocking
        // animation. Otherwise the cut is blocked without any reaction.
        if (animData.blockPenaltyTimer > 0f && targetModel.GetAnimationStatesForAnimation(TargetModel.TargetAnimGroupIDs.eBlocking).count() > 0) {
            blockPenaltyTimer = animData.blockPenaltyTimer;
            SwitchState(TargetStates.eBlocking);
        }
    }

    /// <summary>
    /// Returns true on the first matching blocker entry and enters eBlocking through
    /// HandleCutBlock. Dead targets never block. Without a model, the current animation name is
    /// empty, so only entries with an empty animName can match.
    /// </summary>
    public bool TestCutBlocks(Vector3 cutVelocity) {
        if (IsDead()) {
            return false;
        }

        string currentAnimName = string.Empty;
        float currentAnimPercent = 0f;
        if (targetModel) {
            currentAnimName = targetModel.GetCurrentAnimName();
            currentAnimPercent = targetModel.GetCurrentAnimPercentDone();
        }

        // Only the screen-plane x and y of the cut are tested. A cut moving purely along z has
        // zero direction and is blocked by any entry matching the animation.
        Vector2 cutDirection = new Vector2(cutVelocity.x, cutVelocity.y);
        cutDirection = cutDirection.normalized;

        CutBlocker cutBlocker = null;
        CutBlocker.CutBlockerAnimData animData = null;
        int numCutBlockers = targetData.CutBlockers.count();
        int numAnimData = 0;
        for (int blockerIndex = 0; blockerIndex < numCutBlockers; blockerIndex++) {
            cutBlocker = (CutBlocker) targetData.CutBlockers.objectAtIndex(blockerIndex);
            numAnimData = cutBlocker.animData.count();
            for (int animIndex = 0; animIndex < numAnimData; animIndex++) {
                animData = (CutBlocker.CutBlockerAnimData) cutBlocker.animData.objectAtIndex(animIndex);
                if (animData.animName == currentAnimName) {
                    // The angle is in radians from 0 to pi. With normal (0,1) and bounds 45, a
                    // downward cut (180 degrees) inside the percent window is blocked, while an
                    // upward cut (0 degrees) passes.
                    if (cutDirection.magnitude == 0f || animData.angleBounds <= 0f ||
                        (Mathf.Abs(Mathf.Acos(Vector2.Dot(cutDirection, animData.normal.normalized))) > animData.angleBounds * Mathf.Deg2Rad &&
                         currentAnimPercent >= animData.startPercent && currentAnimPercent <= animData.endPercent)) {
                        HandleCutBlock(cutBlocker, animIndex);
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public Transform[] GetBlockTransforms() {
        return blockTransforms;
    }

    public void HandleCut(Vector3 cutVelocity, bool skipAnims) {
        Weapon currentWeapon = null;
        if (Armory.Instance != null) {
            currentWeapon = Armory.Instance.GetCurrentWeapon();
        }

        // Friendly targets die from any cut. Others lose the weapon's damage, or 1 with no weapon.
        // A target with 3 points hit for 2 keeps 1 and plays a hit reaction.
        if (IsFriendly()) {
            hitPoints = 0f;
        } else if (currentWeapon != null) {
            hitPoints -= currentWeapon.Damage;
        } else {
            hitPoints--;
        }

        // A burning target that runs out of points stays in eBurning rather than switching to
        // eDead.
        if (targetState != TargetStates.eDead && IsDead() && targetState != TargetStates.eBurning) {
            SwitchState(TargetStates.eDead);
        }

        if (!IsDead() && targetData.KnockAround) {
            KnockAround(cutVelocity);
        }

        if (!skipAnims && !IsDead()) {
            Vector3 cutDirection = new Vector3(cutVelocity.x, cutVelocity.y, 0f).normalized;
            // Horizontal dots beyond plus or minus 0.5 choose left or right. A cut along (1,1)
            // gives about 0.71 against a +x camera right and plays the right hit. Weaker
            // horizontal parts fall back to up or down by the vertical sign.
            float horizontalDot = Vector3.Dot(cutDirection, Camera.main.transform.right.normalized);
            TargetModel.TargetAnimGroupIDs hitAnimID;
            if (horizontalDot < -0.5f) {
                hitAnimID = TargetModel.TargetAnimGroupIDs.eHitLeft;
            } else if (horizontalDot > 0.5f) {
                hitAnimID = TargetModel.TargetAnimGroupIDs.eHitRight;
            } else {
                float verticalDot = Vector3.Dot(cutDirection, Camera.main.transform.up.normalized);
                if (verticalDot > 0f) {
                    hitAnimID = TargetModel.TargetAnimGroupIDs.eHitUp;
                } else {
                    hitAnimID = TargetModel.TargetAnimGroupIDs.eHitDown;
                }
            }

            // A reaction already playing is not restarted, and prevHitAnimID is left as it was.
            if (targetModel.IsAnimationPlaying(hitAnimID)) {
                return;
            }

            targetModel.StopAnimation(prevHitAnimID);
            prevHitAnimID = hitAnimID;
            targetModel.PlayAnimation(hitAnimID, false);
        }
    }

    public void CrossFadingToAnim(TargetModel.TargetAnimGroupIDs animID, float fadeTime) {
        // Only balloon targets forward cross-fades. Others ignore the call.
        if (balloon != null) {
            balloon.PlayAnimation(animID, fadeTime);
        }
    }

    /// <summary>
    /// Clears the body's motion and applies one impulse of the editor multiplier's strength.
    /// Balloon targets are pushed up and to the side away from the cut's x sign, relative to the
    /// balloon's parent bone, with a matching spin. Other targets keep the push inside a 45-degree
    /// cone around world up.
    /// </summary>
    private void KnockAround(Vector3 cutVelocity) {
        if (rigidbody_ref == null || !targetData.KnockAround) {
            return;
        }

        float velocityMultiplier = targetData.KnockAroundVelocityMultiplier;
        if (balloon != null) {
            if (cutVelocity.x > 0f) {
                cutVelocity = (-balloon.TargetParentBone.right + Vector3.up) * 0.5f;
                rigidbody_ref.AddTorque(-Transform_Ref.up * velocityMultiplier, ForceMode.Impulse);
            } else {
                cutVelocity = (balloon.TargetParentBone.right + Vector3.up) * 0.5f;
                rigidbody_ref.AddTorque(Transform_Ref.up * velocityMultiplier, ForceMode.Impulse);
            }
        } else {
            // Keep the knock direction within a cone around up
            float maxAngle = 45f;
            if (cutVelocity.sqrMagnitude == 0f) {
                // A zero cut gets a random direction inside the cone.
                cutVelocity = Quaternion.AngleAxis(Random.Range(-maxAngle, maxAngle), Vector3.forward) * Vector3.up;
            }
            cutVelocity = cutVelocity.normalized;

            float angle = Vector3.Angle(cutVelocity, Vector3.up);
            // Directions outside the cone are clamped to its edge. A cut along (1,0,0) is 90
            // degrees from up, becomes -90 because it points right, is clamped to -45, and ends as
            // about (0.71, 0.71, 0), up and to the right.
            if (Mathf.Abs(angle) > maxAngle) {
                float rightDot = Vector3.Dot(cutVelocity, Vector3.right);
                if (rightDot > 0f) {
                    angle = -angle;
                }
                angle = Mathf.Clamp(angle, -maxAngle, maxAngle);
                cutVelocity = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;
            }
        }

        rigidbody_ref.velocity = Vector3.zero;
        rigidbody_ref.angularVelocity = Vector3.zero;
        rigidbody_ref.AddForce(cutVelocity * velocityMultiplier, ForceMode.Impulse);
    }

    /// <summary>
    /// For every rule tied to the new state, takes one pooled target per listed name and queues it
    /// with a freshly rolled delay. Names the pool cannot supply are skipped.
    /// </summary>
    private void AdditionalTargetLaunchForStateChange(TargetStates newState) {
        int numEntries = targetData.AdditionalTargetsToLaunch.count();
        int numToSpawn = 0;
        LaunchAdditionalTargets data = null;
        for (int i = 0; i < numEntries; i++) {
            data = (LaunchAdditionalTargets) targetData.AdditionalTargetsToLaunch.objectAtIndex(i);
            if (data.state != newState) {
                continue;
            }

            numToSpawn = data.names.Length;
            for (int j = 0; j < numToSpawn; j++) {
                Target target = (Target) GameFactory.Instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eTarget, data.names[j]);
                if (target == null) {
                    continue;
                }

                AdditionalTargetToLaunch toLaunch = new AdditionalTargetToLaunch(target, data);
                AdditionalTargetsLaunched.addObject(toLaunch);
            }
        }
    }

    /// <summary>
    /// Counts each pending child toward launch with scaled time, then launches it from the parent's
    /// position. All children launched in one pass share one direction: toward a point 1.5 screen
    /// heights up at the screen's horizontal centre, 10 units from the camera, with y kept at zero
    /// or above and z dropped.
    /// </summary>
    private void UpdateAdditionalTargetsToLaunch(float dt) {
        int numLaunched = AdditionalTargetsLaunched.count();
        AdditionalTargetToLaunch toLaunch = null;

        // Launch towards a point above the top middle of the screen
        Vector3 launchDir = Vector3.zero;
        if (numLaunched > 0) {
            launchDir = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 1.5f, 10f));
            launchDir -= transform_ref.position;
            launchDir = new Vector3(launchDir.x, Mathf.Max(launchDir.y, 0f), 0f);
            launchDir.Normalize();
        }

        bool shouldDie = false;
        for (int i = 0; i < numLaunched; i++) {
            toLaunch = (AdditionalTargetToLaunch) AdditionalTargetsLaunched.objectAtIndex(i);
            // Skipped entries are those already launched and, while the parent is dead or burning,
            // those whose rule is not tied to eDead. Once a launch in this pass sets shouldDie,
            // later entries are counted down even if the parent is dead.
            if (toLaunch.currentDelay > toLaunch.launchData.delay ||
                (((targetState == TargetStates.eDead || targetState == TargetStates.eBurning) && toLaunch.launchData.state != TargetStates.eDead) &&
                 !shouldDie)) {
                continue;
            }

            toLaunch.currentDelay += dt * GameTime.timeScale;
            if (toLaunch.currentDelay > toLaunch.launchData.delay) {
                toLaunch.target.SetInvulnerableTime(toLaunch.launchData.invulnerableTime);
                // Children are initialized with no start delay. They launch on their next
                // UpdateTarget, which the parent makes at the end of its own update.
                toLaunch.target.Initialize(transform_ref.position, Quaternion.LookRotation(launchDir, Vector3.up),
                    Random.Range(toLaunch.launchData.minVelocity, toLaunch.launchData.maxVelocity),
                    -toLaunch.launchData.angleSpread * 0.5f, toLaunch.launchData.angleSpread * 0.5f, 0f);

                if (toLaunch.launchData.deathType != DeathType.eNone) {
                    shouldDie = true;
                }

                // Targets with these two object names always vanish with a pop effect whatever the
                // rule's deathType. The effect keeps its own depth but takes the parent's x and y.
                if (name == "hazmat_zombie" || name == "trench_coat_zombie") {
                    targetModel.SetRenderersEnabled(false);
                    GameObject popEffect = ParticleEffectFactoryInterface.Instance.InstantiatePfx(hazmatPopPFXID, "bloody_pop");
                    if (popEffect) {
                        popEffect.transform.position = new Vector3(Transform_Ref.position.x, Transform_Ref.position.y, popEffect.transform.position.z);
                        if (ParticleEffectFactoryInterface.ShouldDestroyParticles()) {
                            Destroy(popEffect.gameObject, 1f);
                        }
                    }
                } else {
                    switch (toLaunch.launchData.deathType) {
                        case DeathType.eExplode:
                            targetModel.ExplodeModel(0.5f, 1f, transform_ref.position, 0f, 0.5f, ForceMode.Impulse);
                            break;
                        case DeathType.eDissapear:
                            targetModel.SetRenderersEnabled(false);
                            break;
                        case DeathType.eCut:
                            targetModel.Cut(Vector3.up * 50f, true);
                            break;
                    }
                }
            }
        }

        // Die runs after the loop, so every entry in this pass is handled first.
        if (shouldDie) {
            Die();
        }
    }

    /// <summary>
    /// Builds the screen rectangle around the camera's x and y. It doubles the distance from the
    /// camera to the world point under the top-right pixel to get the full width and height. A
    /// side's bit is set when the hitbox lies fully inside that edge. Sides in
    /// sidesToFixPenetration that are not inside get moved back in by the overlap. With the
    /// screen's left edge at -5 and the hitbox's at -5.3, fixing Left moves the target 0.3 right.
    /// </summary>
    private TargetEditorData.ScreenSideBlocks GetSidesEntered(TargetEditorData.ScreenSideBlocks sidesToFixPenetration) {
        TargetEditorData.ScreenSideBlocks sidesEntered = TargetEditorData.ScreenSideBlocks.None;
        if (targetModel.hitBox == null) {
            return sidesEntered;
        }

        Camera cam = Camera.main;
        Vector3 screenCorner = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, 0f));
        float screenWidth = (screenCorner.x - cam.transform.position.x) * 2f;
        float screenHeight = (screenCorner.y - cam.transform.position.y) * 2f;
        Bounds screenBounds = new Bounds(cam.transform.position, new Vector3(screenWidth, screenHeight, 1f));

        if (targetModel.hitBox.bounds.min.x > screenBounds.min.x) {
            sidesEntered |= TargetEditorData.ScreenSideBlocks.Left;
        } else if ((sidesToFixPenetration & TargetEditorData.ScreenSideBlocks.Left) == TargetEditorData.ScreenSideBlocks.Left) {
            transform_ref.position += new Vector3(screenBounds.min.x - targetModel.hitBox.bounds.min.x + float.Epsilon, 0f, 0f);
        }

        if (targetModel.hitBox.bounds.max.x < screenBounds.max.x) {
            sidesEntered |= TargetEditorData.ScreenSideBlocks.Right;
        } else if ((sidesToFixPenetration & TargetEditorData.ScreenSideBlocks.Right) == TargetEditorData.ScreenSideBlocks.Right) {
            transform_ref.position -= new Vector3(targetModel.hitBox.bounds.max.x - screenBounds.max.x + float.Epsilon, 0f, 0f);
        }

        if (targetModel.hitBox.bounds.min.y > screenBounds.min.y) {
            sidesEntered |= TargetEditorData.ScreenSideBlocks.Bottom;
        } else if ((sidesToFixPenetration & TargetEditorData.ScreenSideBlocks.Bottom) == TargetEditorData.ScreenSideBlocks.Bottom) {
            transform_ref.position += new Vector3(0f, screenBounds.min.y - targetModel.hitBox.bounds.min.y + float.Epsilon, 0f);
        }

        if (targetModel.hitBox.bounds.max.y < screenBounds.max.y) {
            sidesEntered |= TargetEditorData.ScreenSideBlocks.Top;
        } else if ((sidesToFixPenetration & TargetEditorData.ScreenSideBlocks.Top) == TargetEditorData.ScreenSideBlocks.Top) {
            transform_ref.position -= new Vector3(0f, targetModel.hitBox.bounds.max.y - screenBounds.max.y + float.Epsilon, 0f);
        }

        return sidesEntered;
    }

    /// <summary>
    /// Only blocking edges the hitbox has already been fully inside are corrected and bounced. If
    /// Bottom was entered earlier and the hitbox now dips below it, the target is pushed back up,
    /// Bottom counts as exited, and the velocity is mirrored about world up.
    /// </summary>
    private void UpdateSideBlocks() {
        if (targetModel.hitBox == null || checkSideBlocks == TargetEditorData.ScreenSideBlocks.None) {
            return;
        }

        TargetEditorData.ScreenSideBlocks sidesToFix = hasEnteredSide & checkSideBlocks;
        TargetEditorData.ScreenSideBlocks sidesEntered = GetSidesEntered(sidesToFix);
        TargetEditorData.ScreenSideBlocks sidesExited = ~sidesEntered & hasEnteredSide & checkSideBlocks;
        hasEnteredSide |= sidesEntered;

        // Bounce off any blocking side we tried to leave through
        if ((sidesExited & TargetEditorData.ScreenSideBlocks.Bottom) == TargetEditorData.ScreenSideBlocks.Bottom) {
            MirrorVelocityWithNormal(Vector2.up, 0.75f);
        }
        if ((sidesExited & TargetEditorData.ScreenSideBlocks.Top) == TargetEditorData.ScreenSideBlocks.Top) {
            // The top edge damps the bounce much harder, keeping a quarter of the speed against
            // three quarters elsewhere.
            MirrorVelocityWithNormal(-Vector2.up, 0.25f);
        }
        if ((sidesExited & TargetEditorData.ScreenSideBlocks.Left) == TargetEditorData.ScreenSideBlocks.Left) {
            MirrorVelocityWithNormal(Vector2.right, 0.75f);
        }
        if ((sidesExited & TargetEditorData.ScreenSideBlocks.Right) == TargetEditorData.ScreenSideBlocks.Right) {
            MirrorVelocityWithNormal(-Vector2.right, 0.75f);
        }
    }

    /// <summary>
    /// Reflects the planar velocity about an inward normal and then damps the whole velocity, z
    /// included. Motion already leaving through the normal is left alone. With v (2,-4), normal up
    /// and damping 0.75, the result is (2,4) scaled to (1.5,3).
    /// </summary>
    private void MirrorVelocityWithNormal(Vector2 normal, float damping) {
        if (rigidbody_ref == null) {
            return;
        }

        normal = normal.normalized;
        Vector2 velocity = new Vector2(rigidbody_ref.velocity.x, rigidbody_ref.velocity.y);
        float normalDot = Vector2.Dot(velocity, normal);
        if (normalDot > 0f) {
            return;
        }

        velocity -= 2f * normalDot * normal;

        // The body is made dynamic for the write, and its earlier kinematic flag is put back
        // afterwards.
        bool wasKinematic = rigidbody_ref.isKinematic;
        rigidbody_ref.isKinematic = false;
        rigidbody_ref.velocity = new Vector3(velocity.x, velocity.y, rigidbody_ref.velocity.z);
        rigidbody_ref.velocity *= damping;
        rigidbody_ref.isKinematic = wasKinematic;
    }

    /// <summary>
    /// Only friendly targets get the push trigger. It is built once: its size is half the model's
    /// bounds, and radius becomes the length of the bounds extents, so extents (0.3,0.4,0) give
    /// 0.5. It always ends disabled until the frustum check or Launch turns it on.
    /// </summary>
    private void SetupFriendlyCollision() {
        if (!IsFriendly()) {
            return;
        }

        if (friendlyCollider == null && targetModel != null) {
            GameObject go = gameObject;
            friendlyCollider = go.GetComponent<BoxCollider>();
            if (friendlyCollider == null) {
                friendlyCollider = go.AddComponent<BoxCollider>();
                BoxCollider model = targetModel.GetComponent<BoxCollider>();
                Bounds bounds;
                if (model != null) {
                    // The model's own box is enabled only long enough to read its bounds.
                    model.enabled = true;
                    bounds = model.bounds;
                    model.enabled = false;
                } else {
                    bounds = targetModel.GetBounds();
                }
                friendlyCollider.size = bounds.size * 0.5f;
                friendlyCollider.center = bounds.center;
                Vector3 e = bounds.extents;
                radius = Mathf.Sqrt(e.x * e.x + e.y * e.y + e.z * e.z);
            }
            friendlyCollider.isTrigger = true;
            go.layer = LayerMask.NameToLayer("Friendly");
        }
        EnableFriendlyCollision(false);
    }

    /// <summary>
    /// Starts tracking a live target whose model collider entered the trigger. Only the first
    /// collider from each target is recorded, along with this target's velocity at that moment. A
    /// fixed push direction and a small kick are then worked out.
    /// </summary>
    private void OnTriggerEnter(Collider other) {
        TargetModelColliderListener tmcl = other.GetComponent<TargetModelColliderListener>();
        if (tmcl == null || tmcl.model == null) {
            return;
        }
        Target enemy = tmcl.model.target;
        if (enemy == null || enemy.IsDead()) {
            return;
        }
        if (enemies.ContainsKey(enemy)) {
            return;
        }

        enemies[enemy] = new CollisionData(other, rigidbody_ref.velocity); 
        SetupFriendlyCollision(enemy);
    }

    private void FixedUpdate() {
        // While the player's health is zero or less, launched sine-wave targets also advance here
        // on the fixed time step, using the same height formula as UpdateTarget.
        if (Game.Instance.CurrentHealth <= 0 &&
            trajectoryType == TargetEditorData.TrajectoryType.eSineWave &&
            targetState != TargetStates.ePreLaunch) {
            launchTime += GameTime.fixedDeltaTime;

            transform_ref.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
            transform_ref.position += (launchDirection.normalized * targetData.sineWaveTrajectoryVel * GameTime.fixedDeltaTime);
            transform_ref.position = new Vector3(transform_ref.position.x, targetData.sineWaveTrajectoryAmp * Mathf.Sin(targetData.sineWaveTrajectoryFreq * launchTime), transform_ref.position.z);
        }

        // UpdateFriendlyCollision only reads the map, so enumerating the keys here is not
        // disturbed.
        foreach (Target enemy in enemies.Keys) {
            UpdateFriendlyCollision(enemy);
        }

        // Edge bouncing applies only to targets in flight, including blocking and boss-hit states.
        if (targetState != TargetStates.eDead && targetState != TargetStates.ePreLaunch && targetState != TargetStates.eBurning) {
            UpdateSideBlocks();
        }

        if (GameTime.timeScale == 0f) {
            return;
        }

        if (rigidbody_ref == null) {
            return;
        }

        // Extra gravity is skipped while time is paused, without a body, or with a zero vector.
        // Otherwise it is scaled by Game.RealTimeScaleDelta and applied as an acceleration.
        if (gravityVector == Vector3.zero) {
            return;
        }

        float realtimeScaleDelta = Game.RealTimeScaleDelta;
        Vector3 force = gravityVector * realtimeScaleDelta;
        rigidbody_ref.AddForce(force, ForceMode.Acceleration);
    }

    /// <summary>
    /// Stops tracking a target only when its recorded collider leaves. Speed still heading along
    /// the push is partly taken back: moving exactly along the push direction gives a dot of 1 and
    /// a unit impulse against it.
    /// </summary>
    private void OnTriggerExit(Collider other) {
        TargetModelColliderListener tmcl = other.GetComponent<TargetModelColliderListener>();
        if (tmcl == null || tmcl.model == null) {
            return;
        }
        Target enemy = tmcl.model.target;
        if (enemy == null) {
            return;
        }
        if (!enemies.ContainsKey(enemy)) {
            return;
        }

        CollisionData cd = enemies[enemy];

        if (cd.collider == other) {
            float negativeVelocityNormal = Vector3.Dot(rigidbody_ref.velocity.normalized, cd.forceDirection);
            if(negativeVelocityNormal > 0f) {
                rigidbody_ref.AddForce(cd.forceDirection * -1.0f * negativeVelocityNormal, ForceMode.Impulse);
            }
            enemies.Remove(enemy);
        }
    }

    /// <summary>
    /// Uses whichever is shorter: the centre-to-centre vector, or the vector from the closest point
    /// on the other's collider bounds. The direction is normalized before z is dropped, so it can
    /// end shorter than one. The distance is clamped to 0.01 through radius and squared, so 0.2
    /// becomes 0.04. When this centre lies inside the other's bounds, the distance is 0.01 and the
    /// direction runs centre to centre.
    /// </summary>
    private void CalculateCollisionForce(Target enemy, CollisionData cd, out Vector3 forceDirection, out float forceDistance) {
        Vector3 enemyVector = transform_ref.position - enemy.Transform_Ref.position;
        float enemyDistance = enemyVector.magnitude;
        Vector3 collisionPoint = cd.collider.ClosestPointOnBounds(transform_ref.position);
        Vector3 collisionVector = transform_ref.position - collisionPoint;
        float collisionDistance = collisionVector.magnitude;
        bool deadOnCenter = collisionDistance == 0f;
        if (deadOnCenter) {
            forceDistance = 0.01f;
            forceDirection = enemyVector;
        } else if (enemyDistance < collisionDistance || deadOnCenter) {
            forceDistance = enemyDistance;
            forceDirection = enemyVector;
        } else {
            forceDistance = collisionDistance;
            forceDirection = collisionVector;
        }

        forceDirection.Normalize();
        forceDirection.Scale(new Vector3(1f, 1f, 0f));
        forceDistance = Mathf.Clamp(forceDistance, 0.01f, radius);
        forceDistance = forceDistance * forceDistance;
    }

    private void SetupFriendlyCollision(Target enemy) {
        CollisionData cd = enemies[enemy];
        Vector3 forceDirection;
        float forceDistance;
        CalculateCollisionForce(enemy, cd, out forceDirection, out forceDistance);

        // A squared distance below 0.1 means the targets are within about 0.32 units.
        if (forceDistance < 0.1f) {
            Vector3 enemyVelocityNormal = enemy.Rigidbody_Ref.velocity.normalized;
            float dot = Vector3.Dot(forceDirection, enemyVelocityNormal);
            // 0.707 is about cos 45 degrees. When the push lies within 45 degrees of the other
            // target's heading, it is replaced by whichever perpendicular of that heading is
            // closer to it, so this target is shoved aside rather than straight ahead.
            if (dot > 0.707f) {
                Vector2 bounceDirectionA = new Vector3(-enemyVelocityNormal.y, enemyVelocityNormal.x);
                Vector2 bounceDirectionB = new Vector3(enemyVelocityNormal.y, -enemyVelocityNormal.x);
                float bounceDirectionADot = Vector3.Dot(bounceDirectionA, forceDirection);
                float bounceDirectionBDot = Vector3.Dot(bounceDirectionB, forceDirection);
                forceDirection = (bounceDirectionADot > bounceDirectionBDot ? bounceDirectionA : bounceDirectionB);
            }
        }

        cd.forceDirection = forceDirection;

        // CollisionData is a struct, so the new direction is kept only by writing it back.
        enemies[enemy] = cd;

        // The entry kick is 2.5 percent of the other target's velocity.
        Vector3 force = enemy.rigidbody.velocity * 0.025f;
        rigidbody_ref.AddForce(force, ForceMode.Impulse);
    }
    /// <summary>
    /// Applies one push per physics step along the direction fixed on entry; only the fresh
    /// distance is used. The push is scaled by how closely the current heading matches the entry
    /// heading, divided by the squared distance, then by 0.01 times the other's speed, and capped
    /// at kMaxCollisionForce. With dot 1, distance 0.2 and speed 4, that is 1/0.04 × 0.04 = 1.0,
    /// capped to 0.5. A heading reversed from entry flips the push.
    /// </summary>
    private void UpdateFriendlyCollision(Target enemy) {
        CollisionData cd = enemies[enemy];
        Vector3 forceDirection;
        float forceDistance;
        CalculateCollisionForce(enemy, cd, out forceDirection, out forceDistance);

        float dot = Vector3.Dot(rigidbody_ref.velocity.normalized, cd.initialVelocity.normalized);
        float denominator = dot / forceDistance;
        Vector3 collisionForce = cd.forceDirection * denominator;

        collisionForce *= 0.01f * enemy.rigidbody.velocity.magnitude;

        denominator = collisionForce.magnitude;
        if (denominator > kMaxCollisionForce) {
            denominator = kMaxCollisionForce;
            collisionForce = collisionForce.normalized * denominator;
        }

        rigidbody_ref.AddForce(collisionForce, ForceMode.Impulse);
    }
}
