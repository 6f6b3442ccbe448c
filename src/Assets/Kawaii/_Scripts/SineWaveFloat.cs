/*
 * Bobs an object up and down on a sine curve driven by the shared Game instance's timeFromStart.
 * Start records the world position as the rest point. Each Update sets the y offset to amplitude ×
 * sin(frequency × time). For example, amplitude 2 at a phase of π/2 gives +2. While bNewCollider
 * is above zero, Update also copies this transform's position and rotation onto collisionGO, and
 * OnDestroy destroys that object.
 */
using UnityEngine;

/// <summary>
/// Animates its transform so that its y position follows Sin wave
/// </summary>
public class SineWaveFloat : MonoBehaviour {

	#region Public Variables
	public float frequency = 0f;
	public float amplitude = 0f;
	
	public bool relativeToSelf = false;

	public float Amplitude
	{
		get { return amplitude; }
		set { amplitude = value; }
	}
	#endregion

	private int bNewCollider = 0;

	private GameObject collisionGO = null;

	private Game game = null;
	
	private SpriteRoot sprite = null;
	private Transform goTransform = null;

	/// <summary>
	/// The world-space rest point. SetPosition moves the centre of the bob in non-relative mode.
	/// </summary>
	private Vector3 fixedPosition = Vector3.zero;
	
	public Vector3 GetPosition()
	{
		return fixedPosition;
	}

	public void SetPosition(Vector3 pos)
	{
		fixedPosition=pos;
	}

	void Start () {
		sprite = GetComponent<SpriteRoot>();
		fixedPosition = transform.position;

		game = Game.Instance;
		goTransform = gameObject.transform;
	}
	
	void Update ()
	{
		if(bNewCollider > 0)
		{
			collisionGO.transform.position = goTransform.position;
			collisionGO.transform.eulerAngles = goTransform.eulerAngles;
			bNewCollider--;
		}

		// Both defaults are 0, so the object stays still until amplitude and frequency are set.
		SetYPos(amplitude * Mathf.Sin(frequency * game.timeFromStart));
	}
	
	public void OnDestroy ()
	{
		RemoveButtonCollider();
	}

	private void SetYPos(float y)
	{
		// Relative mode writes the offset straight into local y, so the object swings around its
		// parent's origin rather than its starting height. World mode adds the offset to the
		// stored rest y, for example 5 + 2 = 7.
		if(relativeToSelf == true)
		{
			goTransform.localPosition = new Vector3(goTransform.localPosition.x, y, goTransform.localPosition.z);
		}
		else
		{
			goTransform.position = new Vector3(goTransform.position.x, fixedPosition.y + y, goTransform.position.z);
		}
	}

	private void SetYPosRecursively(GameObject gameObject, float y)
	{
		if(sprite != null)
		{
			if(relativeToSelf == true)
			{
				gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, y, gameObject.transform.localPosition.z);
			}
			else
			{
				gameObject.transform.position = new Vector3(gameObject.transform.position.x, y, gameObject.transform.position.z);
			}
			
		}
	}
	
	public void RemoveButtonCollider()
	{
		if(collisionGO != null)
		{
			Destroy(collisionGO);
			collisionGO = null;
		}
	}

}
