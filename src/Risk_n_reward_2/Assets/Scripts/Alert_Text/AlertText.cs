/*
 * Shows a text mesh that pops in, holds, then shrinks away and hides its GameObject. Init
 * activates the object, resets the timer and sets the scale to zero. Update then picks a phase
 * from the elapsed time: grow over transTime, hold until lifeTime, shrink over another transTime,
 * then DismissText. Awake reads the default end scale and position from the assigned mesh, so text
 * must be set before Awake runs.
 */
using UnityEngine;

public class AlertText : MonoBehaviour 
{
	public tk2dTextMesh text = null;
	private float lifeTime = 0.0f;
	private float curLifeTime = 0.0f;
	private float startScale = 0.0f;
	private float defaultEndScale = 1.0f;
	private float endScale = 1.0f;
	private float transTime = 0.5f;
	private Vector3 defaultPos = Vector3.zero;

	void Awake()
	{
		defaultEndScale = text.scale.x;
		defaultPos = text.transform.position;
	}

	public void Init(string inText, float inLifeTime)
	{
		Init(inText, inLifeTime, defaultPos, defaultEndScale);
	}

	public void Init(string inText, float inLifeTime, float inEndScale)
	{
		Init(inText, inLifeTime, defaultPos, inEndScale);
	}

	public void Init(string inText, float inLifeTime, Vector3 pos)
	{
		Init(inText, inLifeTime, pos, defaultEndScale);
	}

	public void Init(string inText, float inLifeTime, Vector3 pos, float inEndScale)
	{
		// With empty text or no mesh it returns before activating, so the object keeps its
		// previous state.
		if(string.IsNullOrEmpty(inText) || text == null)
		{
			return;
		}
		
		gameObject.SetActiveRecursively(true);
		
		lifeTime = inLifeTime;
		curLifeTime = 0.0f;
		text.transform.position = pos;
		text.scale = startScale * Vector3.one;
		// Turns literal backslash-n pairs into real line breaks.
		text.text = inText.Replace("\\n", "\n");
		text.Commit();

		endScale = inEndScale;
	}

	
	void Update () 
	{
		curLifeTime += Time.deltaTime;
		
		if(curLifeTime < transTime)
		{
			float t = Mathf.Clamp((transTime == 0.0f)?1.0f:(curLifeTime / transTime), 0.0f, 1.0f);
			// Easing curve that is 0 at t=0 and exactly 1 at t=1. For example, t=0.5 gives about
			// 0.66 here and about 0.93 after the next line.
			t = Mathf.Sin((t * Mathf.PI) * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1 - t, 2.2f) + t;
			t = t * (1 + (1.2f * (1 - t)));
			text.scale = (startScale + (endScale-startScale)*t) * Vector3.one;
			text.Commit();
		}
		else if(curLifeTime > lifeTime)
		{
			if(curLifeTime > (lifeTime + transTime))
			{
				DismissText();
			}
			else
			{
				float t = Mathf.Clamp((transTime == 0.0f)?1.0f:((curLifeTime-lifeTime) / transTime), 0.0f, 1.0f);
				// Reversing t plays the grow curve backwards, so the scale falls from endScale
				// toward startScale.
				t = 1.0f-t;
				t = Mathf.Sin((t * Mathf.PI) * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1 - t, 2.2f) + t;
				t = t * (1 + (1.2f * (1 - t)));
				text.scale = (startScale + (endScale-startScale)*t) * Vector3.one;
				text.Commit();
			}
		}
		else if(text.scale.x != endScale)
		{
			text.scale = endScale * Vector3.one;
			text.Commit();
		}
	}

	public void DismissText()
	{
		gameObject.SetActiveRecursively(false);
	}
}
