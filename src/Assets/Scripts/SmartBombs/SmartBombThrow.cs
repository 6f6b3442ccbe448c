/*
 * Throws one projectile per bomb target, or a single one toward screen centre when there are no
 * targets, at random intervals between the configured minimum and maximum. Init fetches the
 * projectiles and parks them inactive at random spawn points. Update's timer activates the next
 * inactive one and sends it along a Bezier arc to its destination. On arrival the projectile
 * either stops (eDissapear) or flies a second arc away from its spawn point (eFollowArc), and the
 * target at the same index is hit. The bomb counts as done once all targets are hit and, in
 * follow-arc mode, every projectile has finished its second arc.
 */
using UnityEngine;
using MTools;

public class SmartBombThrow : SmartBombProjectileBase
{
    public enum ThrowProjectileDeathType
    {
        eDissapear,
        eFollowArc
    }

    private float minThrowTimerInterval;
    private float maxThrowTimerInterval;
    private float timeSinceLastThrow;
    private float timeForNextThrow;
    private float arcHeight;
    private ThrowProjectileDeathType throwProjectileDeathType;
    private int numProjectilesDoneFollowArc;

    public SmartBombThrow(SmartBombEditorDataThrow data)
        : base(data)
    {
        minThrowTimerInterval = data.MinThrowTimerInterval;
        maxThrowTimerInterval = data.MaxThrowTimerInterval;
        arcHeight = data.ArcHeight;
        smartBombType = SmartBombType.eBombThrow;
        timeSinceLastThrow = 0.0f;
        timeForNextThrow = 0.0f;
        throwProjectileDeathType = data.ThrowProjectileDeathType;

        numProjectilesDoneFollowArc = 0;
    }

    public override void Init()
    {
        base.Init();
		numProjectilesDoneFollowArc = 0;

        GetTimeForNextThrow();
        // Starting the elapsed time at the first interval makes the first Update throw at once.
        timeSinceLastThrow = timeForNextThrow;

        int num = bombTargets.count();
        // With no targets, one projectile is still made, and a placeholder index 0 in
        // targetsToHitIndicies stands for it. ProjectileReachedTarget removes that entry when the
        // projectile lands.
        if (num == 0)
        {
            // if no targets, fake the projectiles distribution to the center
            targetsToHitIndicies.addObject(0);
            num = 1;
        }
        CreateProjectiles(num);
        if (projectiles.count() == 0)
        {
            // The factory returned nothing, so the placeholder is dropped and nothing is
            // positioned.
            targetsToHitIndicies.clear();
            return;
        }

        for (int i = 0; i < num; ++i)
        {
            Projectile proj = (Projectile)projectiles.objectAtIndex(i);
            GameObject projObj = proj.projectileObj;
            Transform spawnPoint = GetRandomSpawnPoint();
            proj.spawnTx = spawnPoint.transform;
            projObj.transform.position = spawnPoint.transform.position;
            projObj.transform.rotation = spawnPoint.transform.rotation;
            // Deactivated so that LaunchNextProjectile treats it as not yet thrown.
            projObj.SetActiveRecursively(false);
        }
    }

    public override bool Update(float timeDelta)
    {
        bool updating = base.Update(timeDelta);

        timeSinceLastThrow += timeDelta;
        // Several throws can happen in one frame. With fixed 0.1 s intervals and 0.35 s elapsed,
        // the loop launches three times and keeps 0.05 s. A failed launch ends the loop, which
        // also stops it when the interval is 0.
        while (timeSinceLastThrow >= timeForNextThrow)
        {
            timeSinceLastThrow -= timeForNextThrow;
            GetTimeForNextThrow();
            if (!LaunchNextProjectile())
                break;
        }

        // eDissapear needs only all targets hit. eFollowArc also needs numProjectilesDoneFollowArc
        // to reach the projectile count.
        bool isDone = AllTargetsHit() && (throwProjectileDeathType != ThrowProjectileDeathType.eFollowArc || !(numProjectilesDoneFollowArc < projectiles.count()));

        if (isDone)
        {
            OnDone();
        }

        // True only when this bomb is done and the base update also returned true.
        return isDone && updating;
    }

    private void GetTimeForNextThrow()
    {
        // The float overload of Random.Range can return either bound.
        timeForNextThrow = UnityEngine.Random.Range(minThrowTimerInterval, maxThrowTimerInterval);
    }

    /// <summary>
    /// Launches the first inactive projectile in list order and reports whether one was found.
    /// Projectile i flies to bombTargets i. An index past the targets aims at the screen centre, 4
    /// units in front of projectileCamera.
    /// </summary>
    private bool LaunchNextProjectile()
    {
        bool launched = false;
        int count = projectiles.count();
        for (int i = 0; i < count; ++i)
        {
            Projectile proj = (Projectile)projectiles.objectAtIndex(i);
            GameObject projObj = proj.projectileObj;
            // find the first inactive
            if (projObj.active)
                continue;

            projObj.gameObject.SetActiveRecursively(true);

            launched = true;

            Vector3 dest = Vector3.zero;
            if (i < bombTargets.count())
            {
                Target target = (Target)bombTargets.objectAtIndex(i);
                dest = CalculateProjDestination(target);
            }
            else
            {
                dest = projectileCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 4.0f));
            }

            MoveAlongBezierCurve moveAlong = projObj.GetComponent<MoveAlongBezierCurve>();
            if (moveAlong == null)
            {
                moveAlong = projObj.AddComponent<MoveAlongBezierCurve>();
            }
            // The control point is the midpoint raised by arcHeight. For example, (0,0,0) to
            // (4,0,0) with arcHeight 2 gives (2,2,0).
            Vector3 ctrl = (dest + projObj.transform.position) * 0.5f;
            ctrl += Vector3.up * arcHeight;
            float length = (projObj.transform.position - dest).magnitude;
            // Flight time is straight-line distance over travelSpeed, so 4 units at speed 2 takes
            // 2 s. A speed of 0 gives 0 instead of a division by zero.
            float moveTime = (travelSpeed != 0.0f) ? length / travelSpeed : 0.0f;
            moveAlong.Initialize(projObj.transform.position, dest, ctrl, moveTime, new MoveAlongBezierCurve.OnReachedEndPos(ProjectileReachedTarget), MoveAlongBezierCurve.MoveToType.eCoserp);

            ReadyProjectileAnimation(proj, moveTime);

            OnThrow(proj);
            break;
        }
        return launched;
    }

    /// <summary>
    /// Finds the active projectile whose MoveAlongBezierCurve is the curve that finished and
    /// applies the death type. It then sets cutVelocity from the curve's up vector and hits the
    /// target at the same index, or removes the placeholder for a throw with no target.
    /// </summary>
    private void ProjectileReachedTarget(MoveAlongBezierCurve curve)
    {
        int count = projectiles.count();
        GameObject projObj = null;
        for (int i = 0; i < count; ++i)
        {
            Projectile proj = (Projectile)projectiles.objectAtIndex(i);
            projObj = proj.projectileObj;
            if (!projObj.active)
                continue;
            MoveAlongBezierCurve moveAlong = projObj.GetComponent<MoveAlongBezierCurve>();
            if (moveAlong != null && moveAlong == curve)
            {
                switch (throwProjectileDeathType)
                {
                    case ThrowProjectileDeathType.eDissapear:
                        OnProjectileDone(proj);
                        break;
                    case ThrowProjectileDeathType.eFollowArc:
                        // The spawn-to-here offset (x, y, z) becomes (x, -z, y) and is added to
                        // the current position. An offset of (2,3,0) gives a second leg of
                        // (2,0,3). The same curve is reused with a lerp, a control point pushed
                        // along world forward, and OnProjectileDoneFollowArc as its callback.
                        Vector3 target = (projObj.transform.position - proj.spawnTx.position);
                        target = new Vector3(target.x, -target.z, target.y);
                        target = projObj.transform.position + target;
                        Vector3 ctrl = (target + projObj.transform.position) * 0.5f;
                        ctrl += Vector3.forward * arcHeight;
                        float length = (projObj.transform.position - target).magnitude;
                        float moveTime = (travelSpeed != 0.0f) ? length / travelSpeed : 0.0f;
                        curve.Initialize(projObj.transform.position, target, ctrl, moveTime, new MoveAlongBezierCurve.OnReachedEndPos(OnProjectileDoneFollowArc), MoveAlongBezierCurve.MoveToType.eLerp);
                        break;
                }

                cutVelocity = curve.transform.up;
                if (i < bombTargets.count())
                {
                    OnTargetHit((Target)bombTargets.objectAtIndex(i));
                }
                else
                {
                    targetsToHitIndicies.removeObjectAtIndex(0);
                }
                break;
            }
        }
    }

    private void OnProjectileDoneFollowArc(MoveAlongBezierCurve curve)
    {
        // Counted before the lookup, so Update's done check sees every finished second arc.
        ++numProjectilesDoneFollowArc;
        int count = projectiles.count();
        GameObject projObj = null;
        for (int i = 0; i < count; ++i)
        {
            Projectile proj = (Projectile)projectiles.objectAtIndex(i);
            projObj = proj.projectileObj;
            if (curve.gameObject == projObj)
            {
                OnProjectileDone(proj);
                break;
            }
        }
    }

    protected override void OnProjectileDone(Projectile projectile)
    {
        base.OnProjectileDone(projectile);
		// Parks the projectile 1000 units behind the main camera to hide it. It stays active, so
		// LaunchNextProjectile never picks it again.
		projectile.projectileObj.transform.position = Camera.main.transform.position - Camera.main.transform.forward * 1000.0f;
    }
}
