// Stand-in for iTween (the game's modified copy, with a public Ease and geoSinOut): MoveTo/ScaleTo/ValueTo run as a component on the target.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutQuad, easeInOutQuad, easeOutCubic, easeOutBack, easeInElastic, geoSinOut }
	public enum LoopType { none, loop, pingPong }

	string mKind;
	Hashtable mArgs;
	EaseType mEase;
	LoopType mLoop;
	bool mLocal, mRealTime, mStarted, mDone, mReverse;
	float mTime, mDelay, mElapsed, mLastReal;
	Vector3[] mNodes;
	float[] mLengths;
	Vector3 mFromScale, mToScale;
	float mFrom, mTo;

	// Nothing needs loading ahead of a first tween here.
	public static void Init(GameObject target)
	{
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "move");
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "scale");
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "value");
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>())
			t.Finish();
	}

	static void Launch(GameObject target, Hashtable args, string kind)
	{
		// A new move or scale takes over from one already running on the object; value tweens run side by side.
		if (kind != "value")
		{
			foreach (iTween t in target.GetComponents<iTween>())
				if (t.mKind == kind && !t.mDone)
					t.Finish();
		}
		iTween tween = target.AddComponent<iTween>();
		tween.mKind = kind;
		tween.mArgs = new Hashtable(args);
		// A missing easetype gives linear here, where iTween's own default is easeOutExpo.
		tween.mEase = (EaseType)Option(args, "easetype", typeof(EaseType), EaseType.linear);
		tween.mLoop = (LoopType)Option(args, "looptype", typeof(LoopType), LoopType.none);
		tween.mLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
		tween.mRealTime = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];
		tween.mTime = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.mDelay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		tween.mLastReal = Time.realtimeSinceStartup;
	}

	static object Option(Hashtable args, string key, Type enumType, object fallback)
	{
		object v = args[key];
		if (v == null)
			return fallback;
		if (v is string)
			return Enum.Parse(enumType, (string)v, true);
		return v;
	}

	void Finish()
	{
		mDone = true;
		enabled = false;
		Destroy(this);
	}

	void Update()
	{
		if (mDone)
			return;
		float dt;
		if (mRealTime)
		{
			float now = Time.realtimeSinceStartup;
			dt = now - mLastReal;
			mLastReal = now;
		}
		else
		{
			dt = Time.deltaTime;
		}
		if (mDelay > 0f)
		{
			mDelay -= dt;
			if (mDelay > 0f)
				return;
			dt = -mDelay;
			mDelay = 0f;
		}
		if (!mStarted)
			Begin();
		mElapsed += dt;
		if (mTime <= 0f || mElapsed >= mTime)
		{
			if (mLoop == LoopType.none || mTime <= 0f)
			{
				Apply(mLoop == LoopType.pingPong && mReverse ? 0f : 1f);
				if (mLoop == LoopType.none)
				{
					Finish();
					Callback("oncomplete", null, false);
				}
				return;
			}
			int passes = Mathf.FloorToInt(mElapsed / mTime);
			mElapsed -= passes * mTime;
			if (mLoop == LoopType.pingPong && passes % 2 == 1)
				mReverse = !mReverse;
		}
		float p = mElapsed / mTime;
		Apply(mReverse ? 1f - p : p);
	}

	void Begin()
	{
		// No onstart callback is sent here, unlike iTween.
		mStarted = true;
		float distance = 0f;
		if (mKind == "move")
		{
			Vector3 start = mLocal ? transform.localPosition : transform.position;
			Vector3[] path = mArgs["path"] as Vector3[];
			if (path != null)
			{
				// Path nodes are joined by straight lines in this stub, whereas iTween moves along
				// a curved spline through them.
				mNodes = new Vector3[path.Length + 1];
				mNodes[0] = start;
				path.CopyTo(mNodes, 1);
			}
			else
			{
				mNodes = new Vector3[] { start, (Vector3)mArgs["position"] };
			}
			mLengths = new float[mNodes.Length];
			for (int i = 1; i < mNodes.Length; i++)
				mLengths[i] = mLengths[i - 1] + Vector3.Distance(mNodes[i - 1], mNodes[i]);
			distance = mLengths[mNodes.Length - 1];
		}
		else if (mKind == "scale")
		{
			mFromScale = transform.localScale;
			mToScale = (Vector3)mArgs["scale"];
			distance = Vector3.Distance(mFromScale, mToScale);
		}
		else
		{
			mFrom = Convert.ToSingle(mArgs["from"]);
			mTo = Convert.ToSingle(mArgs["to"]);
			distance = Mathf.Abs(mTo - mFrom);
		}
		if (mArgs.ContainsKey("speed") && !mArgs.ContainsKey("time"))
		{
			float speed = Convert.ToSingle(mArgs["speed"]);
			mTime = speed > 0f ? distance / speed : 0f;
		}
	}

	void Apply(float p)
	{
		if (mKind == "value")
		{
			Callback("onupdate", Ease(mEase, mFrom, mTo, p), true);
			return;
		}
		float e = Ease(mEase, 0f, 1f, p);
		if (mKind == "move")
		{
			Vector3 pos = PathPoint(e);
			if (mLocal)
				transform.localPosition = pos;
			else
				transform.position = pos;
		}
		else
		{
			transform.localScale = mFromScale + (mToScale - mFromScale) * e;
		}
		Callback("onupdate", null, false);
	}

	// The point at fraction e of the path's length; beyond 0..1 it carries on along the end segments.
	Vector3 PathPoint(float e)
	{
		int last = mNodes.Length - 1;
		float total = mLengths[last];
		if (total <= 0f)
			return mNodes[last];
		float d = e * total;
		int i = 1;
		while (i < last && mLengths[i] < d)
			i++;
		float seg = mLengths[i] - mLengths[i - 1];
		float f = seg > 0f ? (d - mLengths[i - 1]) / seg : 1f;
		return mNodes[i - 1] + (mNodes[i] - mNodes[i - 1]) * f;
	}

	void Callback(string key, object value, bool withValue)
	{
		string method = mArgs[key] as string;
		if (string.IsNullOrEmpty(method))
			return;
		GameObject target = mArgs[key + "target"] as GameObject;
		if (target == null)
			target = gameObject;
		if (mArgs.ContainsKey(key + "params"))
			target.SendMessage(method, mArgs[key + "params"]);
		else if (withValue)
			target.SendMessage(method, value);
		else
			target.SendMessage(method);
	}

	public static float Ease(EaseType type, float start, float end, float value)
	{
		float c = end - start;
		float t = value;
		switch (type)
		{
		case EaseType.easeOutQuad:
			return -c * t * (t - 2f) + start;
		case EaseType.easeInOutQuad:
			t *= 2f;
			if (t < 1f)
				return c * 0.5f * t * t + start;
			t -= 1f;
			return -c * 0.5f * (t * (t - 2f) - 1f) + start;
		case EaseType.easeOutCubic:
			t -= 1f;
			return c * (t * t * t + 1f) + start;
		case EaseType.easeOutBack:
			const float s = 1.70158f;
			t -= 1f;
			return c * (t * t * ((s + 1f) * t + s) + 1f) + start;
		case EaseType.easeInElastic:
			if (t <= 0f)
				return start;
			if (t >= 1f)
				return end;
			const float period = 0.3f;
			t -= 1f;
			return -(c * Mathf.Pow(2f, 10f * t) * Mathf.Sin((t - period / 4f) * (2f * Mathf.PI) / period)) + start;
		case EaseType.geoSinOut:
			return c * Mathf.Sin(t * Mathf.PI * 0.5f) + start;
		default:
			return c * t + start;
		}
	}
}
