using UnityEngine;
using MTools;

/// <summary>
/// Throws a single projectile through the targets from right to left, then sends it to a return
/// point.
/// </summary>
public class SmartBombBoomerang : SmartBombProjectileBase
{
	private Projectile boomerang;
	private Vector3 targetPosition;
	private bool hasStarted;
	private bool hasReachedEnd;
	private int targetIndex;
	private float rotateTowardsTargetSpeed;
	private string[] returnPointNames;
	
	public SmartBombBoomerang(SmartBombEditorDataBoomerang data)
		: base (data)
	{
		boomerang = null;
		targetPosition = Vector3.zero;
		hasStarted = hasReachedEnd = false;
		targetIndex = -1;
		rotateTowardsTargetSpeed = data.RotateTowardsTargetSpeed;
		
		smartBombType = SmartBombType.eBombBoomerang;
		// The names are cloned so that pruning in Init does not change the data object.
		returnPointNames = (string[])data.ReturnPointNames.Clone();
	}
	
	/// <summary>
	/// Init this instance.
	/// </summary>
	public override void Init()
	{
		base.Init();
		hasStarted = hasReachedEnd = false;
		SortTargetsRightToLeft();
		CreateProjectiles(1);
		// If no projectile was created, the bomb is marked as ended so the next Update calls
		// OnDone.
		if(projectiles.count() == 0)
		{
			boomerang = null;
			hasReachedEnd = true;
			return;
		}
		boomerang = (Projectile)projectiles.objectAtIndex(0);
		GameObject projectileObj = boomerang.projectileObj;
		boomerang.spawnTx = GetRandomSpawnPoint().transform;
		projectileObj.transform.position = boomerang.spawnTx.position;
		projectileObj.transform.rotation = boomerang.spawnTx.rotation;
		
		// The projectile stays inactive until the first GoToPosition activates it and calls
		// OnThrow.
		projectileObj.SetActiveRecursively(false);
		
		targetIndex = 0;
		
		// Drops return point names that have no spawn point and keeps the rest in order. Example:
		// with 3 names and the second missing, 2 names remain. The pruned list replaces the field
		// for later Inits.
		int count = returnPointNames.Length;
		MArray toRemove = MArrayFactory.MArray(count);
		
		for(int i=0;i<count;++i)
		{
			SpawnPointManager.SpawnPoint spawnPoint = SpawnPointManager.Instance.GetSpawnPointByName(returnPointNames[i]);
			
			if(spawnPoint == null)
			{
				toRemove.addObject(i);
				Debug.Log("Smart Bomb Boomerang : failed to locate spawn point with name " + returnPointNames[i] + ".");
			}
		}
		
		if(toRemove.count() != 0)
		{
			int missingPointCount = toRemove.count();
			int newCount = count - missingPointCount;
			MArray spawnNamesBackup = MArrayFactory.MArray(newCount);
			
			bool add = true;
			for(int i=0;i<count;++i)
			{
				add = true;
				for(int j=0;j<missingPointCount;++j)
				{
					if((int)toRemove.objectAtIndex(j) == i)
					{
						add = false;
						break;
					}
				}
				
				if(add)
				{
					spawnNamesBackup.addObject(returnPointNames[i]);
				}
			}
			
			returnPointNames = new string[newCount];
			for(int i=0;i<newCount;++i)
			{
				returnPointNames[i] = (string)spawnNamesBackup.objectAtIndex(i);
			}
		}
	}
	/// <summary>
	/// Updates the specified Smart Bomb.
	/// </summary>
	/// <returns><c>true</c> if it's done, <c>false</c> if it's not done.</returns>
	/// <param name="timeDelta">Time delta.</param>
	public override bool Update(float timeDelta)
	{
		// The base Update runs every frame so the time transition keeps advancing; the bomb is
		// done only when the projectile has finished and the base is done.
		bool ret = base.Update(timeDelta);
		
		if(hasReachedEnd)
		{
			// This runs on every frame after the end; the isDone guard in OnDone keeps it from
			// acting twice.
			OnDone();
		}
		else if(!hasStarted)
		{
			// With no targets, the projectile flies to the screen center 4 units in front of the
			// camera. Arriving there sends it to a return point, because index 0 is not below a
			// count of 0.
			if(bombTargets.count() == 0)
			{
				GoToPosition(projectileCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 4.0f)), false);
			}
			else
			{
				GoToPosition(CalculateProjDestination((Target)bombTargets.objectAtIndex(targetIndex)), false);
			}
			
			hasStarted = true;
		}
		else
		{
			RotateToTargetDirection();
		}
		
		if(boomerang != null)
		{
			// The cut direction follows the projectile's up axis.
			cutVelocity = boomerang.projectileObj.transform.up;
		}
		
		return hasReachedEnd && ret;
	}
	
	/// <summary>
	/// Gets a random return point.
	/// </summary>
	/// <returns>Random return point</returns>
	private Transform GetRandomReturnPoint()
	{
		Transform ret = null;
		
		if(returnPointNames.Length > 0)
		{
			ret = SpawnPointManager.Instance.GetSpawnPointByName(returnPointNames[Random.Range(0, returnPointNames.Length)]).transform;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Go to the specified position.
	/// </summary>
	/// <param name="posToGo">The position to go to.</param>
	/// <param name="isLastDestination">If set to <c>true</c> this is the last destination, the bomb will thus return to the projectile room after reaching target position.</param>
	private bool GoToPosition(Vector3 posToGo, bool isLastDestination)
	{
		// Check if something wasn't created right.
		if(boomerang == null || boomerang.projectileObj == null)
		{
			return false;
		}
		targetPosition = posToGo;
		
		// Get the projectile object
		GameObject projectileObj = boomerang.projectileObj;
		
		// If it's not active, activate the recursively
		if(!projectileObj.active)
		{
			projectileObj.SetActiveRecursively(true);
			
			OnThrow(boomerang);
		}
		
		// Get the bezier curve component, and add it if it doesn't exist
		MoveAlongBezierCurve movingScript = projectileObj.GetComponent<MoveAlongBezierCurve>();
		
		if(movingScript == null)
		{
			movingScript = projectileObj.AddComponent<MoveAlongBezierCurve>();
		}
		
		// The control point is the midpoint, so the curve is a straight line.
		Vector3 control = (posToGo + projectileObj.transform.position) * 0.5f;
		
		MoveAlongBezierCurve.OnReachedEndPos del = new MoveAlongBezierCurve.OnReachedEndPos(BoomerangReachedDestination);
		
		if(isLastDestination)
		{
			del = new MoveAlongBezierCurve.OnReachedEndPos(BoomerangReachedLastDestination);
		}
		
		float distance = Vector3.Distance(projectileObj.transform.position, posToGo);
		// Travel time is distance over speed, so 6 units at speed 12 takes 0.5; a zero speed gives
		// a time of 0.
		float time = travelSpeed != 0 ? distance / travelSpeed : 0;
		
		movingScript.Initialize(
			projectileObj.transform.position
			, posToGo
			, control
			, time
			, del
			, MoveAlongBezierCurve.MoveToType.eCoserp
		);
		
		ReadyProjectileAnimation(boomerang, time);
		return true;
	}
	/// <summary>
	/// Rotates the boomerang towards the target direction.
	/// </summary>
	private void RotateToTargetDirection()
	{
		if(boomerang == null || boomerang.projectileObj == null)
		{
			return;
		}
		
		Transform bombTransform = boomerang.projectileObj.transform;
		
		Vector3 dif = targetPosition - bombTransform.position;
		
		if(dif.sqrMagnitude == 0)
		{
			return;
		}
		
		// look rotation to aim at the target
		Quaternion qMeToTarget = Quaternion.LookRotation(dif
			, targetIndex < bombTargets.count()? bombTransform.up : Vector3.up);
		
		float dTime = Game.RealTimeScaleDelta;
		
		// Rotate towards target
		bombTransform.rotation = Quaternion.Slerp(bombTransform.rotation, qMeToTarget, dTime*rotateTowardsTargetSpeed);
	}
	
	/// <summary>
	/// Called when the boomerang reached the edestination position.
	/// </summary>
	/// <param name="curve">Curve.</param>
	private void BoomerangReachedDestination(MoveAlongBezierCurve curve)
	{
		if(targetIndex < bombTargets.count())
		{
			Target target = (Target)bombTargets.objectAtIndex(targetIndex);
			OnTargetHit(target);
		}
		// The index advances even when no target was hit, so each arrival moves on to the next
		// leg.
		++targetIndex;
		
		if(targetIndex < bombTargets.count())
		{
			GoToPosition(CalculateProjDestination((Target)bombTargets.objectAtIndex(targetIndex)), false);
		}
		else
		{
			Transform returnPoint = GetRandomReturnPoint();
			if(returnPoint == null)
			{
				// Falls back to the spawn point when no valid return point remains.
				returnPoint = boomerang.spawnTx;
			}
			GoToPosition(returnPoint.position, true);
		}
	}
	
	/// <summary>
	/// Called when the boomerang reached the last destination position.
	/// </summary>
	/// <param name="curve">Curve.</param>
	private void BoomerangReachedLastDestination(MoveAlongBezierCurve curve)
	{
		OnProjectileDone(boomerang);
	}
	
	protected override void OnProjectileDone(Projectile projectile)
	{
		// The projectile is parked 1000 units behind the main camera instead of being destroyed.
		projectile.projectileObj.transform.position = Camera.main.transform.position - Camera.main.transform.forward * 1000;
		hasReachedEnd = true;
	}
	
	/// <summary>
	/// Sorts the targets right to left.
	/// </summary>
	private void SortTargetsRightToLeft()
	{
		int bombTargetsCount = bombTargets.count();
		Target curTarget;
		for(int i=0;i<bombTargetsCount;++i)
		{
			curTarget = (Target)bombTargets.objectAtIndex(i);
			
			for(int j=i+1;j<bombTargetsCount;++j)
			{
				// Not a really clean cast...
				Target nextTarget = (Target)bombTargets.objectAtIndex(j);
				
				if(curTarget.Transform_Ref.position.x < nextTarget.Transform_Ref.position.x)
				{
					bombTargets.setObjectAtIndex(nextTarget, i);
					bombTargets.setObjectAtIndex(curTarget, j);
					
					curTarget = nextTarget;
				}
			}
		}
	}
}
