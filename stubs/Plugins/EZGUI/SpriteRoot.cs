// Stand-in for EZ GUI / SpriteManager 2's SpriteRoot: a sprite's width and height, with the renderer its users read.
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
	public float width;
	public float height;

	protected virtual void Awake()
	{
		SpriteSupport.Attach(this);
	}

	public virtual void SetSize(float width, float height)
	{
		this.width = width;
		this.height = height;
	}
}
