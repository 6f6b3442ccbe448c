// Stand-in for 2D Toolkit's tk2dSlicedSprite: a sprite stretched to dimensions; its placeholder quad is dimensions times scale.
using UnityEngine;

public class tk2dSlicedSprite : tk2dBaseSprite
{
	[SerializeField] Vector2 mDimensions = Vector2.one;

	public Vector2 dimensions { get { return mDimensions; } set { mDimensions = value; Build(); } }

	protected override Bounds LocalBounds(Vector3 size)
	{
		return new Bounds(Vector3.zero, new Vector3(size.x * Mathf.Abs(mDimensions.x), size.y * Mathf.Abs(mDimensions.y), 0f));
	}
}
