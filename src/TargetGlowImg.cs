/*
 * Shows one of two glow sprites, chosen by SetIsDark. While rotSpeed is nonzero, it also turns the
 * glow each frame to face the main camera and spins it about its facing axis by an accumulated
 * angle.
 */
using UnityEngine;

public class TargetGlowImg : MonoBehaviour {
	public PackedSprite lightSprite;
	public PackedSprite darkSprite;
	public float rotSpeed;
	
	float rotation;
	// Use this for initialization
	void Awake () {
		lightSprite.gameObject.SetActiveRecursively(false);
		darkSprite.gameObject.SetActiveRecursively(false);
	}

	public void SetIsDark(bool isDark)
	{
		lightSprite.gameObject.SetActiveRecursively(!isDark);
		darkSprite.gameObject.SetActiveRecursively(isDark);
	}

	// Update is called once per frame
	void Update () {
		ApplyRotation(Time.deltaTime);
	}
	
	public void ApplyRotation(float dt)
	{
		if(rotSpeed != 0.0f)
		{
			rotation += 360.0f * dt;
			// The angle wraps into the range 0 to 360, e.g. 350 plus 18 becomes 8.
			rotation %= 360.0f;
			transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
			transform.Rotate(transform.forward * rotation);
		}
	}
}
