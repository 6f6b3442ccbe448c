/*
 * Runs a slow-motion boss sequence in response to "boss_hit" events from the state machine. The
 * first hit on a boss moves and zooms the camera onto it while easing GameTime down. Later hits
 * shake the camera. Then the camera pulls back and time is restored, along a different path if the
 * boss was killed. The constructor captures the starting view as startCameraBounds, and
 * FixCameraOutOfBounds keeps every later view inside it. Update must be called each frame: it
 * advances bossState from eTransToBoss to eAtTarget to eTransFromBoss, and EndBossMode calls Reset
 * to return it to eNone.
 */
using UnityEngine;

public class BossManager : ISMEventDelegate
{
    public ParticleEffectID bossAttackParticleID = new ParticleEffectID("Boss_Attack");

    public BossManager()
    {
        // Only "boss_hit" is subscribed. All three delegate callbacks below pass the event to
        // OnEvent.
        StateMachine.MainInstance().RegisterEventDelegate("BossManager", this, new string[1]{"boss_hit"});
        // Reset must run first because it is what assigns camera from Camera.main. The bounds
        // lines below would use a null camera without it.
        Reset();
        // The distance from the camera centre to the right screen edge, doubled, gives the full
        // view width. Height is found the same way from the top edge.
        float x = (camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, 0.0f, 0.0f)).x - camera.transform.position.x) * 2f;
        float y = (camera.ScreenToWorldPoint(new Vector3(0.0f, camera.pixelHeight, 0.0f)).y - camera.transform.position.y) * 2f;
        startCameraBounds = new Bounds(camera.transform.position, new Vector3(x, y, 1f));
    }

    bool ISMEventDelegate.OnPost(SMEvent ev)
    {
        return OnEvent(ev);
    }

    bool ISMEventDelegate.OnPostedEvent(SMEvent ev)
    {
        return OnEvent(ev);
    }

    bool ISMEventDelegate.OnBroadcaseEvent(SMEvent ev)
    {
        return OnEvent(ev);
    }

    public bool IsInBossMode
    {
        get
        {
            return isInBossMode;
        }
    }

    /// <summary>
    /// If a sequence is in progress, this first snaps the camera back to the pose saved at its
    /// start. It then restores every tuning value and GameTime's initial scale. startTimeScale and
    /// startCameraBounds are left alone.
    /// </summary>
    public void Reset()
    {
        if(isInBossMode && camera != null)
        {
            camera.transform.position = cameraStartPosition;
            camera.orthographicSize = cameraStartOrthographicSize;
        }
        cameraStartPosition = cameraShakeStartPos = cameraShakeEndPos = Vector3.zero;
        cameraStartOrthographicSize = 0.0f;
        // This is the time scale held during the cut, so 0.0125 runs the game at 1.25% speed.
        slowSpeed = 0.0125f;
        cameraTransitionTime = 0.5f;
        speedTransitionTime = 0.5f;
        cameraEndOrthographicSize = 0.3f;
        cameraShakeRadius = 0.045f;
        cameraShakeTotalTime = 0.075f;
        cameraShakeCurrentTime = 0.0f;
        cameraShakeYOffset = 0.0f;
        cameraShakeYOffsetMaxMovement = 0.01f;
        cameraShakeYOffsetCurMovement = 0.0f;
        // The time allowed in eAtTarget, measured in Update's dt, before the boss counts as
        // surviving and the player is hurt.
        bossCutTimeLimit = 5f;
        cameraExplosionTransitionTime = 1f;
        slowExplosionTransitionTime = 0.6f;
        isCameraShaking = false;
        transFromBossStartPos = Vector3.zero;
        bossWasKilled = false;
        damageWasDone = false;
        bossTarget = null;
        isInBossMode = false;
        bossState = BossManager.BossState.eNone;
        camera = Camera.main;
        transitionTime = 0.0f;
        GameTime.timeScale = Game.InitialTimeScale;
        GameTime.fixedDeltaTime = Game.InitialFixedDeltaTime;
    }
    
    public void Update(float dt)
    {
        switch(bossState)
        {
            case BossManager.BossState.eTransToBoss:
                transitionTime += dt;

                bool bCameraFinished = false;
                // Progress is clamped to 0..1, and a zero duration jumps straight to 1. It is then
                // eased with a sine. For example, 0.25 into a 0.5 transition gives t = 0.5, then
                // sin(π/4) ≈ 0.71, so the camera is 71% of the way there at half time.
                float t = Mathf.Clamp(cameraTransitionTime == 0.0f ? 1.0f : transitionTime / cameraTransitionTime, 0.0f, 1.0f);
                bCameraFinished = t == 1.0f;
                t = Mathf.Sin(t * Mathf.PI / 2.0f);

                // The target is the boss's current position each frame, with the camera's own z
                // kept, so a moving boss is followed.
                camera.transform.position = Vector3.Lerp(cameraStartPosition, new Vector3(bossTarget.Transform_Ref.position.x, bossTarget.Transform_Ref.position.y, camera.transform.position.z), t);
                camera.orthographicSize = Mathf.Lerp(cameraStartOrthographicSize, cameraEndOrthographicSize, t);

                FixCameraOutOfBounds();

                float t_speed = Mathf.Clamp(speedTransitionTime == 0.0f ? 1.0f : transitionTime / speedTransitionTime, 0.0f, 1.0f);
                // The state only advances when both the camera ramp and the time-scale ramp have
                // finished.
                bCameraFinished = bCameraFinished && t_speed == 1.0f;
                t_speed = Mathf.Sin(t_speed * Mathf.PI / 2.0f);

                GameTime.timeScale = Mathf.Lerp(startTimeScale, slowSpeed, t_speed);
                // fixedDeltaTime scales with timeScale, so physics still steps as often per real
                // second while slowed.
                GameTime.fixedDeltaTime = GameTime.timeScale * Game.InitialFixedDeltaTime;

                if(bCameraFinished)
                {
                    bossState = BossManager.BossState.eAtTarget;
                    transitionTime = 0.0f;
                    ParticleEffectFactoryInterface.Instance.OnBeginSlowMotion();
                }
                break;
            case BossManager.BossState.eAtTarget:
                transitionTime += dt;
                // Each shake moves the camera linearly from its start to its end point once, over
                // cameraShakeTotalTime, and does not return. The next shake starts from wherever
                // this one ended.
                if(isCameraShaking)
                {
                    cameraShakeCurrentTime += dt;
                    float t_shake = Mathf.Clamp(cameraShakeTotalTime == 0.0f ? 1.0f : cameraShakeCurrentTime / cameraShakeTotalTime, 0.0f, 1.0f);
                    camera.transform.position = Vector3.Lerp(cameraShakeStartPos, cameraShakeEndPos, t_shake);
                    FixCameraOutOfBounds();
                    if(cameraShakeCurrentTime >= cameraShakeTotalTime)
                    {
                        isCameraShaking = false;
                        cameraShakeCurrentTime = 0;
                    }
                }
                // Running out of time counts as the boss surviving. Damage is applied, and the
                // pull-back starts from the boss's position at that moment.
                if(transitionTime >= bossCutTimeLimit)
                {
                    bossState = BossManager.BossState.eTransFromBoss;
                    ApplyDamage();
                    transFromBossStartPos = bossTarget.Transform_Ref.position;
                    transitionTime = 0.0f;
                }
                break;
            case BossManager.BossState.eTransFromBoss:
                transitionTime += dt;

                bool bCamereaDone = false;
                float t_trans;
                // The survival path reverses the zoom-in. Its size target is
                // Game.InitialCameraOrthoSize, not the size saved at the start.
                if(bossWasKilled == false) // if boss survived.
                {
                    t_trans = Mathf.Clamp(cameraTransitionTime == 0.0f ? 1.0f : transitionTime / cameraTransitionTime, 0.0f, 1.0f);
                    bCamereaDone = t_trans == 1.0f;
                    t_trans = Mathf.Sin(t_trans * Mathf.PI / 2.0f);

                    camera.transform.position = Vector3.Lerp(new Vector3(transFromBossStartPos.x, transFromBossStartPos.y, camera.transform.position.z), cameraStartPosition, t_trans);
                    camera.orthographicSize = Mathf.Lerp(cameraEndOrthographicSize, Game.InitialCameraOrthoSize, t_trans);
                }
                else // boss was killed
                {
                    // The kill path has two phases, each lasting cameraExplosionTransitionTime ×
                    // 0.6 (0.6 with the defaults). Phase one moves from the boss to the midpoint
                    // toward the start position and zooms out to 60% of the initial size. Phase
                    // two settles at the start.
                    float explosionZoomOutFactor = .6f;
                    t_trans = Mathf.Clamp(cameraExplosionTransitionTime * explosionZoomOutFactor == 0.0f ? 1.0f : transitionTime / (float)(cameraExplosionTransitionTime*explosionZoomOutFactor), 0.0f, 1.0f);
                    
                    Vector3 cameraTargetLocation = new Vector3(transFromBossStartPos.x, transFromBossStartPos.y, camera.transform.position.z);
                    Vector3 cameraMiddleLocation = cameraTargetLocation + (cameraStartPosition - cameraTargetLocation) * .5f;
                    
                    if (t_trans < 1.0f)
                    {
                        // This curve is 0 at t = 0 and 1 at t = 1, so the camera ends phase one
                        // exactly at the midpoint. It overshoots in between. For example, at t =
                        // 0.5: sin(0.5π·0.5125) ≈ 0.721, times 0.5^2.2 ≈ 0.218, plus 0.5 gives ≈
                        // 0.657, times 1.6 gives ≈ 1.05, just past the midpoint and zoom target.
                        t_trans = (float) (Mathf.Sin(t_trans * Mathf.PI * (.2f + 2.5f*t_trans*t_trans*t_trans)) * Mathf.Pow(1.0f - t_trans, 2.2f) + t_trans) * (1.0f + 1.2f*(1.0f - t_trans));
                        camera.transform.position = cameraTargetLocation + (cameraMiddleLocation - cameraTargetLocation) * t_trans;
                        camera.orthographicSize = cameraEndOrthographicSize + (Game.InitialCameraOrthoSize * explosionZoomOutFactor - cameraEndOrthographicSize) * t_trans;
                    }
                    else
                    {
                        t_trans = Mathf.Clamp(cameraExplosionTransitionTime * explosionZoomOutFactor == 0.0f ? 1.0f : (transitionTime - (cameraExplosionTransitionTime*explosionZoomOutFactor)) / (float)(cameraExplosionTransitionTime * explosionZoomOutFactor), 0.0f, 1.0f);
                        bCamereaDone = t_trans == 1.0f;
                        // Smoothstep, 3t² − 2t³, so phase two starts and stops with no sudden jump
                        // in speed.
                        t_trans = t_trans * t_trans * (3.0f - 2.0f * t_trans);

                        camera.transform.position = Vector3.Lerp(cameraMiddleLocation, cameraStartPosition, t_trans);
                        camera.orthographicSize = Mathf.Lerp(Game.InitialCameraOrthoSize * explosionZoomOutFactor, Game.InitialCameraOrthoSize, t_trans);
                    }
                }
                
                FixCameraOutOfBounds();

                if(!bossWasKilled)
                {
                    // Time comes back to normal over speedTransitionTime (0.5) if the boss
                    // survived, or slowExplosionTransitionTime (0.6) if it was killed. The
                    // sequence ends only once both the camera and the time scale are done.
                    t_trans = Mathf.Clamp(speedTransitionTime == 0 ? 1 : transitionTime / speedTransitionTime, 0, 1);
                }
                else
                {
                    t_trans = Mathf.Clamp(slowExplosionTransitionTime == 0.0f ? 1.0f : transitionTime / slowExplosionTransitionTime, 0.0f, 1.0f);
                }

                bCamereaDone = bCamereaDone && t_trans == 1.0f;
                t_trans = Mathf.Sin(t_trans * (Mathf.PI / 2));

                // The ramp goes back to Game.InitialTimeScale, not to the startTimeScale captured
                // on entry.
                GameTime.timeScale = Mathf.Lerp(slowSpeed, Game.InitialTimeScale, t_trans);
                GameTime.fixedDeltaTime = GameTime.timeScale * Game.InitialFixedDeltaTime;

                if(bCamereaDone)
                {
                    EndBossMode();
                }
                break;
        }
    }

    /// <summary>
    /// This saves the camera pose and time scale that every later transition starts from. Setting
    /// wasInBossMode on the target stops the same boss from starting a second sequence. Any
    /// force-gauge slow motion is ended before this code takes over GameTime.
    /// </summary>
    private void StartBossMode(Target target)
    {
        if(target == null)
            return;

        isInBossMode = true;
        bossWasKilled = false;
        target.wasInBossMode = true;
        bossTarget = target;
        target.SwitchState(Target.TargetStates.eBossHit);
        bossState = BossManager.BossState.eTransToBoss;
        cameraStartPosition = camera.transform.position;
        cameraStartOrthographicSize = camera.orthographicSize;
        transitionTime = 0.0f;
        startTimeScale = GameTime.timeScale;
        if(Game.Instance.cutManager != null && Game.Instance.cutManager.forceGauge != null)
        {
            Game.Instance.cutManager.forceGauge.EndSlowMotion();
        }
    }

    /// <summary>
    /// The two flags limit the player to one lost health per sequence, and none if the boss was
    /// killed. This is called both at the time limit and again in EndBossMode, and Reset clears
    /// damageWasDone.
    /// </summary>
    public void ApplyDamage()
    {
        if(!bossWasKilled && !damageWasDone)
        {
            Game.Instance.RemoveHealth(1);
            ParticleEffectFactoryInterface.Instance.InstantiatePfx(bossAttackParticleID, "player_hurt");
            AudioManager.Play("player_hurt", 0.85f);
            damageWasDone = true;
        }
    }

    /// <summary>
    /// A boss that is still alive and not in ePreLaunch is set falling. Reset then snaps the camera
    /// to the pose saved in StartBossMode, because isInBossMode is still true at that point.
    /// </summary>
    private void EndBossMode()
    {
        ApplyDamage();
        if(bossTarget != null && (!bossTarget.IsDead() && bossTarget.targetState != Target.TargetStates.ePreLaunch))
            bossTarget.SwitchState(Target.TargetStates.eFalling);
        Reset();
        ParticleEffectFactoryInterface.Instance.OnEndSlowMotion();
    }

    /// <summary>
    /// The first hit on a living boss that has not had a sequence starts one. While a sequence
    /// runs, hits on any other target are ignored.
    /// </summary>
    private void HandleBossCut(Target target)
    {
        if(target == null || !target.isBoss)
            return;

        if(!isInBossMode && !target.IsDead() && !target.wasInBossMode)
        {
            StartBossMode(target);
            return;
        }

        if(isInBossMode && target != bossTarget)
            return;

        // A killing hit counts outside boss mode or before pull-back begins. During eTransToBoss
        // the timer is zeroed, so the point text gets the full factor 1. At eAtTarget after 2 of 5
        // time units, the factor is 1 − 2/5 = 0.6.
        if(target.IsDead() && (!isInBossMode || bossState == BossManager.BossState.eAtTarget || bossState == BossManager.BossState.eTransToBoss))
        {
            target.targetModel.ExplodeModel(0.5f, 1f, target.Transform_Ref.position, 0.0f, 0.5f, ForceMode.Impulse);
            bossWasKilled = true;
            if(isInBossMode)
            {
                if(bossState == BossManager.BossState.eTransToBoss)
                    transitionTime = 0.0f;
                bossState = BossManager.BossState.eTransFromBoss;
                transFromBossStartPos = bossTarget.Transform_Ref.position;
            }
            else
                transitionTime = 0.0f;
            Game.Instance.cutManager.CreateBossPointText(target, 1.0f - Mathf.Clamp01(bossCutTimeLimit != 0.0f ? transitionTime / bossCutTimeLimit : 1.0f));
            // The pull-back timer then starts from the moment of the kill.
            transitionTime = 0.0f;                
        }
        else
        {
            // A non-lethal hit while at the target starts a shake, but only when no shake is
            // already running.
            if(!target.IsDead() && bossState == BossManager.BossState.eAtTarget && !isCameraShaking)
            {
                isCameraShaking = true;
                cameraShakeCurrentTime = 0.0f;
                cameraShakeStartPos = camera.transform.position;
                cameraShakeEndPos = CalculateCameraShakeEndPosition();
            }
        }
    }

    /// <summary>
    /// The end point lies cameraShakeRadius (0.045) from the boss, at a random angle within ±15° of
    /// horizontal. The 180° flip puts it on the far side of the boss from the camera.
    /// </summary>
    private Vector3 CalculateCameraShakeEndPosition()
    {
        Vector3 zero = new Vector3(0.0f, 0.0f, 0.0f);
        if(bossTarget == null)
            return zero;
        float angleRangeToShake = 15;
        float displacementAngle = Random.Range(-angleRangeToShake, 0.0f + angleRangeToShake);
        if(bossTarget.Transform_Ref.position.x < camera.transform.position.x)
            displacementAngle += 180.0f;
        displacementAngle *= Mathf.Deg2Rad;
        zero.x = bossTarget.Transform_Ref.position.x + cameraShakeRadius * Mathf.Cos(displacementAngle);
        zero.y = bossTarget.Transform_Ref.position.y + cameraShakeRadius * Mathf.Sin(displacementAngle);
        zero.z = camera.transform.position.z;

        // A vertical offset drifts by ±0.01 per shake, in a direction chosen at random the first
        // time. It reverses once the point would be more than the radius above or below the boss.
        // For example, at +15° (≈0.0116 up), an offset of 0.04 gives 0.0516, which is more than
        // 0.045, so the offset returns to 0.03 and the direction flips.
        if(cameraShakeYOffsetCurMovement == 0.0f)
            cameraShakeYOffsetCurMovement = Random.Range(0, 2) == 0 ? cameraShakeYOffsetMaxMovement : -cameraShakeYOffsetMaxMovement;

        cameraShakeYOffset += cameraShakeYOffsetCurMovement;
        float dist = Mathf.Abs(bossTarget.Transform_Ref.position.y - (zero.y + cameraShakeYOffset));
        if(dist > cameraShakeRadius)
        {
            cameraShakeYOffset -= cameraShakeYOffsetCurMovement;
            cameraShakeYOffsetCurMovement = -cameraShakeYOffsetCurMovement;
        }
        dist = Mathf.Abs(bossTarget.Transform_Ref.position.y - (zero.y + cameraShakeYOffset));
        if(dist > cameraShakeRadius)
        {
            cameraShakeYOffset = 0.0f;
        }
        zero.y += cameraShakeYOffset;
        return zero;
    }

    /// <summary>
    /// The current view rectangle is rebuilt from the top-right screen corner. The camera is then
    /// shifted so that rectangle lies within startCameraBounds. For example, start x range −1..1
    /// and view −1.2..−0.6 gives a shift of +0.2. If the view is wider than the bounds, the min
    /// side wins.
    /// </summary>
    public void FixCameraOutOfBounds()
    {
        Vector3 point = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, camera.pixelHeight, 0.0f));
        float x = (point.x - camera.transform.position.x) * 2f;
        float y = (point.y - camera.transform.position.y) * 2f;
        Bounds bounds = new Bounds(camera.transform.position, new Vector3(x, y, 1f));
        Vector3 zero = Vector3.zero;
        if(startCameraBounds.min.x > bounds.min.x)
            zero.x = startCameraBounds.min.x - bounds.min.x;
        else if(startCameraBounds.max.x < bounds.max.x)
            zero.x = startCameraBounds.max.x - bounds.max.x;
        if(startCameraBounds.min.y > bounds.min.y)
            zero.y = startCameraBounds.min.y - bounds.min.y;
        else if(startCameraBounds.max.y < bounds.max.y)
            zero.y = startCameraBounds.max.y - bounds.max.y;
        camera.transform.position += zero;
    }

    /// <summary>
    /// A boss leaving play forces the pull-back from its last position. Clearing bossTarget also
    /// makes HandleBossCut ignore any later hits on it.
    /// </summary>
    public void BossReachedOutOfBounds(Target target)
    {
        if(target != null && target == bossTarget)
        {
            if(bossState != BossManager.BossState.eTransFromBoss)
            {
                transFromBossStartPos = bossTarget.Transform_Ref.position;
                transitionTime = 0.0f;
                bossState = BossManager.BossState.eTransFromBoss;
            }
            bossTarget = null;
        }
    }

    private enum BossState
    {
        eNone,
        eTransToBoss,
        eAtTarget,
        eTransFromBoss,
    }

    /// <summary>
    /// Event data is cast straight to Target. Other event names do nothing.
    /// </summary>
    private bool OnEvent(SMEvent ev)
    {
        switch(ev.EventName())
        {
            case "boss_hit":
            {
                HandleBossCut((Target)ev.EventData());
                break;
            }
        }
        return false;
    }

    private Target bossTarget;
    private bool isInBossMode;
    private BossManager.BossState bossState;
    /// <summary>
    /// One timer shared by every state, set back to 0 at each state change.
    /// </summary>
    private float transitionTime;
    private float bossCutTimeLimit;
    private Vector3 transFromBossStartPos;
    private Camera camera;
    private Vector3 cameraStartPosition;
    private float cameraStartOrthographicSize;
    private float cameraEndOrthographicSize;
    private float cameraTransitionTime;
    private float cameraShakeRadius;
    private float cameraShakeTotalTime;
    private float cameraShakeCurrentTime;
    private Vector3 cameraShakeEndPos;
    private Vector3 cameraShakeStartPos;
    private float cameraShakeYOffset;
    private float cameraShakeYOffsetMaxMovement;
    private float cameraShakeYOffsetCurMovement;
    private bool isCameraShaking;
    private float startTimeScale;
    private float slowSpeed;
    private float speedTransitionTime;
    /// <summary>
    /// Captured once in the constructor, and Reset never changes it.
    /// </summary>
    private Bounds startCameraBounds;
    private float cameraExplosionTransitionTime;
    private float slowExplosionTransitionTime;
    /// <summary>
    /// Picks between the survival and the explosion pull-back paths in Update.
    /// </summary>
    private bool bossWasKilled;
    private bool damageWasDone;
}
