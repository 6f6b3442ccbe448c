// Stand-in for 2D Toolkit's clipped-sprite sample: a sprite showing only the part between clipBottomLeft and clipTopRight (0..1).
using UnityEngine;

public class tk2dClippedSpriteSample : tk2dBaseSprite
{
	[SerializeField] Vector2 mClipBottomLeft = Vector2.zero;
	[SerializeField] Vector2 mClipTopRight = Vector2.one;

	/// <summary>
	/// The mesh returned has bounds set but no vertices, unlike 2D Toolkit, whose clipped sprite
	/// builds the clipped quad's geometry.
	/// </summary>
	public Mesh mesh { get { return BuiltMesh; } }
	public Vector2 clipBottomLeft { get { return mClipBottomLeft; } set { mClipBottomLeft = value; Build(); } }
	public Vector2 clipTopRight { get { return mClipTopRight; } set { mClipTopRight = value; Build(); } }

	protected override Bounds LocalBounds(Vector3 size)
	{
		Vector2 lo = new Vector2(Mathf.Clamp01(mClipBottomLeft.x), Mathf.Clamp01(mClipBottomLeft.y));
		Vector2 hi = new Vector2(Mathf.Clamp01(mClipTopRight.x), Mathf.Clamp01(mClipTopRight.y));
		hi = new Vector2(Mathf.Max(lo.x, hi.x), Mathf.Max(lo.y, hi.y));
		Vector3 center = new Vector3(((lo.x + hi.x) * 0.5f - 0.5f) * size.x, ((lo.y + hi.y) * 0.5f - 0.5f) * size.y, 0f);
		return new Bounds(center, new Vector3((hi.x - lo.x) * size.x, (hi.y - lo.y) * size.y, 0f));
	}
}
