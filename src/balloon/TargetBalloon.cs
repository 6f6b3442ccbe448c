/*
 * Carries a target that hangs under a balloon. Init swaps the hierarchy so the target sits under
 * TargetParentBone. Launch resets the rope joints and physics and connects the target's balloon
 * bone, and UpdateBalloon moves the balloon each frame and redraws the rope. A trigger hit from an
 * object named collision bursts the balloon and drops the target; Reset puts the target back and
 * makes all bodies kinematic. Awake caches the renderers, the Animation components, the hinge
 * joints with their rest poses, and the animation groups.
 */
using UnityEngine;

public class TargetBalloon : MonoBehaviour {
	public Transform TargetParentBone;
	
	public TargetModel.TargetModelInspectorAnimInfo [] InspectorAnimations;
	
	[HideInInspector]
	public Target target;
	Vector3 velocity;
	private BoxCollider balloonCollider;
	
	MTools.MArray Renderers;
	MTools.MArray Animations;
	
	private bool balloonIsKilled;
	
	/// <summary>
	/// Twelve slots indexed by animation group id; a slot stays null until a clip is registered for
	/// that group.
	/// </summary>
	TargetModel.AnimInfo [] animationInfos;
	
	public LineRenderer lineRenderer;
	
	class HingeJointData
	{
		public GameObject GO;
		public HingeJoint joint;
		public Rigidbody rigidbody;
		public Vector3			originalLocalPos = Vector3.zero;
		public Quaternion 		originalLocalRot = Quaternion.identity;
	};
	
	/// <summary>
	/// HingeJointData entries in depth-first order; this order sets the rope's control points in
	/// UpdateLineRenderer.
	/// </summary>
	MTools.MArray	hingeJoints;
	
	public bool GetBalloonIsKilled() { return balloonIsKilled; }
	
	// Use this for initialization
	void Awake () {
		Renderers = new MTools.MArray();
		Animations = new MTools.MArray();
		
		FindRenderersAndAnimations(transform, Renderers, Animations);
		
		animationInfos = new TargetModel.AnimInfo[12];
		for(int i = 0; i < 12; ++i)
		{
			animationInfos[i] = null;
		}
		if(InspectorAnimations != null)
		{
			foreach(TargetModel.TargetModelInspectorAnimInfo animInfo in InspectorAnimations)
			{
				// verify anims exist
				if(verifyAnimationWithName(animInfo.AnimationName))
				{
					AddAnimation(animInfo.AnimationName, animInfo.TargetAnimGroupID);
				}
			}
		}
		hingeJoints = new MTools.MArray();
		FindHingeJoints(transform, hingeJoints);
	}
	
	/// <summary>
	/// Searches only descendants, not this transform, and records each joint's starting local pose
	/// for ResetJoints.
	/// </summary>
	void FindHingeJoints(Transform parent, MTools.MArray joints)
	{
		foreach(Transform child in parent)
		{
			HingeJoint joint = child.gameObject.GetComponent<HingeJoint>();
			
			if(joint != null)
			{
				HingeJointData Data = new HingeJointData();
				
				Data.GO = joint.gameObject;
				Data.joint = joint;
				Data.rigidbody = joint.gameObject.rigidbody;
				Data.originalLocalPos = joint.gameObject.transform.localPosition;
				Data.originalLocalRot = joint.gameObject.transform.localRotation;
				
				joints.addObject(Data);
			}
			
			FindHingeJoints(child, joints);
		}
	}
	
	void TraverseRigidBodies(Transform parent, bool clear, bool changeKinematic, bool isKinematic)
	{
		Rigidbody RB = (Rigidbody)parent.rigidbody;
		if(RB)
		{
			bool prevKinematic = RB.isKinematic;
			// The body is made non-kinematic while its velocities are zeroed. It is then set to
			// the requested kinematic state or restored to its previous one.
			RB.isKinematic = false;
			
			if(clear)
			{
				// clear any movement
				RB.angularVelocity = Vector3.zero;
				RB.velocity = Vector3.zero;
			}
			
			if(changeKinematic)
			{
				RB.isKinematic = isKinematic;
			}
			else
			{
				RB.isKinematic = prevKinematic;
			}
		}

		foreach(Transform child in parent)
		{
			TraverseRigidBodies(child, clear, changeKinematic, isKinematic);
		}
	}
	
	void ResetJoints()
	{
		HingeJointData	hjd = null;
		GameObject go = null;
		int count = this.hingeJoints.count();
		for( int i = 0; i < count; ++i)
		{
			hjd = (HingeJointData)hingeJoints.objectAtIndex(i);
			if(hjd == null)
			{
				continue;
			}
			
			go = hjd.GO;
			if(go == null)
			{
				continue;
			}
			
			go.transform.localPosition = hjd.originalLocalPos;
			go.transform.localRotation = hjd.originalLocalRot;
		}
	}
	
	bool verifyAnimationWithName(string name)
	{
		if(string.IsNullOrEmpty(name))
		{
			return false;
		}
		
		// Returns false as soon as one Animation component lacks the clip or its lookup throws.
		// With no Animation components it returns true.
		for(int i = 0; i < Animations.count(); ++i)
		{	
			Animation animation = null;
			AnimationState AS = null;
			try 
			{
				animation = (Animation)Animations.objectAtIndex(i);
				if(animation == null)
				{
					continue;
				}

				AS = animation[name];
			}
			catch
			{
				AS = null;
			}
			if(AS == null)
		    {
		        return false;
		    }
		}
		return true;
	}
	void AddAnimation(string animationName, TargetModel.TargetAnimGroupIDs targetAnimGroupID)
	{
		// Ids outside 0 to 11 are ignored, matching the 12 slots made in Awake.
		if((int)targetAnimGroupID < 0 || (int)targetAnimGroupID >= 12)
		{
			return;
		}
		
		if(animationInfos[(int)targetAnimGroupID] == null)
		{
			animationInfos[(int)targetAnimGroupID] = new TargetModel.AnimInfo();
			animationInfos[(int)targetAnimGroupID].animIndex = -1;
			animationInfos[(int)targetAnimGroupID].animNames = new MTools.MArray();
			animationInfos[(int)targetAnimGroupID].isLooping = false;
		}
		
		animationInfos[(int)targetAnimGroupID].animNames.addObject(animationName);
	}
	void FindRenderersAndAnimations(Transform t, MTools.MArray renderers, MTools.MArray animations)
	{
		if(t.renderer != null)
		{
			renderers.addObject(t.renderer);
		}

		Animation[] tAnimations = t.gameObject.GetComponents<Animation>();
		foreach(Animation a in tAnimations)
		{
			animations.addObject(a);
		}
		
		foreach(Transform child in t)
		{
			FindRenderersAndAnimations(child, renderers, animations);
		}
	}
	
	public void Init()
	{
		this.transform.parent = this.target.transform.parent;
		this.target.transform.parent = TargetParentBone;
		
		this.target.targetModel.dontManageKillCut = true;
		
		balloonIsKilled = false;
		velocity = Vector3.zero;
		
		if(balloonCollider == null)
		{
			balloonCollider = (BoxCollider)gameObject.GetComponent("BoxCollider");
		}
	}
	
	void UpdateTargetPosToBone()
	{
		if(TargetParentBone == null || target == null || target.targetModel == null)
		{
			return;
		}
		
		Transform bone = target.targetModel.GetBalloonBone();
		if(bone == null)
		{
			return;
		}
		
		// Moves the target so its balloon bone lands on TargetParentBone; e.g. a parent bone at
		// (0,5,0) and a balloon bone at (0,4,0) shift the target up by 1.
		Vector3 offset = (TargetParentBone.position - bone.position);
		target.transform.position += offset;
	}
	
	Joint GetTargetConnectionJoint()
	{
		// Reuses the CharacterJoint on the target's balloon bone or adds one. When it adds one, it
		// also fixes the target's rigidbody to the bone's rigidbody, unless a FixedJoint is
		// already there. Returns null if the model has no balloon bone.
		CharacterJoint joint = null;
		Transform bone = target.targetModel.GetBalloonBone();
        if (bone != null) 
		{
			joint = bone.gameObject.GetComponent<CharacterJoint>();
			if(!joint)
			{
				joint = bone.gameObject.AddComponent<CharacterJoint>();
				
                FixedJoint j2 = target.Rigidbody_Ref.gameObject.GetComponent<FixedJoint>();
                if (!j2) {
                    j2 = target.Rigidbody_Ref.gameObject.AddComponent<FixedJoint>();
                    j2.connectedBody = joint.gameObject.rigidbody;
                }
			}
		}	
		return joint;
	}
	
	public void InitLaunch(Vector3 inLaunchPos, Vector3 inVelocity)
	{
		transform.position = inLaunchPos;
		transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
		
		target.Transform_Ref.localRotation = Quaternion.identity;
		
		velocity = inVelocity;
	}
	
	public void Launch()
	{
		// The joints return to their rest pose and the target is snapped to the bone before the
		// bodies are cleared and released, so the physics starts from the rest pose.
		EnableRenderers(true);
		ResetJoints();
		UpdateTargetPosToBone();
		
		TraverseRigidBodies(transform, true, true, false);
		
		// The root is kinematic, so only UpdateBalloon moves it, while the jointed bodies below it
		// stay dynamic.
		transform.rigidbody.isKinematic = true;
		
		Joint joint = GetTargetConnectionJoint();
		if(joint)
		{
			joint.connectedBody = TargetParentBone.gameObject.rigidbody;
		}
	}
	
	public bool isInFrustum()
	{
		int count = Renderers.count();
		Renderer Render = null;
		for(int i = 0; i < count; i++)
		{
			Render = (Renderer)Renderers.objectAtIndex(i);
			// Renderer.isVisible is true when any camera renders it, so one enabled, visible
			// renderer is enough.
			if(Render != null && Render.enabled && Render.isVisible)
			{
				return true;	
			}
		}
		
		return false;
	}
	
	public void UpdateLineRenderer()
	{
		if(lineRenderer == null)
		{
			return;
		}
		
		HingeJointData	hjd = null;
		int count = this.hingeJoints.count();
		// The control points are the rope start, one point per hinge joint, and TargetParentBone
		// last; e.g. three joints give five points.
		Vector3 [] balloonPoints = new Vector3[count + 2];
		balloonPoints[0] = Vector3.zero;
		for( int i = 0; i < count; ++i)
		{
			hjd = (HingeJointData)hingeJoints.objectAtIndex(i);
			
			if(hjd.GO)
			{
				// Zero marks the start point as unset, so it takes the parent position of the
				// first joint object that still exists.
				if(balloonPoints[0] == Vector3.zero)
				{
					balloonPoints[0] = hjd.GO.transform.parent.position;
				}
				balloonPoints[i + 1] = hjd.GO.transform.position;
			}
			else
			{
				balloonPoints[i + 1] = Vector3.zero;
			}
		}
		balloonPoints[balloonPoints.Length - 1] = TargetParentBone.position;

		int resolution = 30;
		// The curve through these control points is sampled at 30 positions.
		var points = Interpolate.NewBezier(Interpolate.Ease(Interpolate.EaseType.Linear), balloonPoints, resolution);
		
		var pts = new System.Collections.Generic.List<Vector3>(points);
		lineRenderer.SetVertexCount(resolution);
		int numPoints = pts.Count;
		// need to set the first and last positions now since
		// we want them to be exact and this is easier with the
		// list than worrying about the array in the loop 
		// below
		lineRenderer.SetPosition (0, pts[0]);
		lineRenderer.SetPosition (resolution-1, pts[numPoints-1]);
		
		for (int i = 1; i < (resolution-1); ++i)
		{
			lineRenderer.SetPosition (i,  pts[i]);
		}
	}
	
	public void UpdateBalloon(float dt)
	{
		// Scaled by GameTime.timeScale, so a timeScale of 0 freezes the balloon.
		dt *= GameTime.timeScale;
		UpdateLineRenderer();
		
		if(target.targetState == Target.TargetStates.eDead
			|| target.targetState == Target.TargetStates.eBurning
			|| target.targetState == Target.TargetStates.eFalling)
		{
			// Once the target is dead, burning or falling, the balloon ignores its launch velocity
			// and drifts up at 0.5 units per second of scaled time.
			transform.position += (Vector3.up*0.5f) * dt;
		}
		else
		{
			// E.g. a velocity of (2,1,0) with a scaled dt of 0.1 moves the balloon by (0.2,0.1,0).
			transform.position += velocity * dt;
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(other.name == "collision" && !target.IsDead())
		{
			Joint joint = GetTargetConnectionJoint();
			if(joint)
			{
				// if the target has been hit and completely knocked off of his
				// balloon, we need to destroy the joint connecting the balloon
				// and the attach point.
				GameObject.Destroy(joint);
			}
			
			// mark balloon as burst
			EnableRenderers(false);
			// The target returns to the balloon's parent, which is the level Init took it from.
			this.target.transform.parent = transform.parent;
			target.SwitchState(Target.TargetStates.eFalling);
			// It becomes a dynamic body with no leftover motion, so it falls from rest.
			target.Rigidbody_Ref.isKinematic = false;
			
			target.Rigidbody_Ref.angularVelocity = Vector3.zero;
			target.Rigidbody_Ref.velocity = Vector3.zero;
			
			// This flag makes OnTargetDead skip the fall-apart, since the balloon is already gone.
			balloonIsKilled = true;
			
		}
	}
	
	public void Reset()
	{
		this.target.transform.parent = TargetParentBone;
		
		balloonIsKilled = false;
		
		// The connection joint is destroyed here and rebuilt by GetTargetConnectionJoint on the
		// next Launch.
		Joint joint = GetTargetConnectionJoint();
		if(joint)
		{
			GameObject.Destroy(joint);
		}
		
		// Clears all motion and leaves every body kinematic until Launch releases them.
		TraverseRigidBodies(transform, true, true, true);
	}
	
	void EnableRenderers(bool enabled)
	{
		int count = Renderers.count();
		Renderer	Render = null;
		for(int rIndex = 0; rIndex < count; rIndex++)
		{
			Render = (Renderer)Renderers.objectAtIndex(rIndex);
			
			Render.enabled = enabled;
		}
	}
	
	public void OnTargetDead()
	{
		if(this.balloonIsKilled)
		{
			return;
		}
		
		var tModel = target.targetModel;
		// While the balloon is still attached, the model's fall-apart is run with the balloon
		// attachment name from the target model.
		tModel.FallAppartBtmUp(new string[] { tModel.BalloonMeshAtchDeathName} );		
	}
	
	string GetAnimationNameForGroup(TargetModel.TargetAnimGroupIDs animID)
	{
		string animName = null;
		if((int)animID < 0 || (int)animID >= 12)
		{
			return animName;
		}
		TargetModel.AnimInfo animInfo = animationInfos[(int)animID];
		if(animInfo == null)
		{
			return animName;
		}
		
		int nameCount = animInfo.animNames.count();
		// Random.Range with ints excludes the upper bound, so three names give index 0, 1 or 2.
		animName = (string)animInfo.animNames.objectAtIndex( UnityEngine.Random.Range(0, nameCount) );
		return animName;
	}
	
	public void PlayAnimation(TargetModel.TargetAnimGroupIDs animID, float fadeTime)
	{
		string animName = null;
		animName = GetAnimationNameForGroup(animID);
		if(animName == null)
		{
			return;
		}

		Animation animation = null;
		int animCount = this.Animations.count();
		for(int i = 0; i < animCount; ++i)
		{
			animation = (Animation)Animations.objectAtIndex(i);
			if(animation == null)
			{
				continue;
			}
			
			// Every Animation component is rewound and crossfaded to the same randomly chosen
			// clip.
			animation.Rewind();
			animation.CrossFade(animName, fadeTime);
		}
	}
}
