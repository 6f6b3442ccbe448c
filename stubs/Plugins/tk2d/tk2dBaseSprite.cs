// Stand-in for 2D Toolkit's tk2dBaseSprite: holds sprite id, colour and scale; its mesh is a placeholder quad one unit square times scale.
using System.Collections.Generic;
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	// Sprite names are numbered in the order they are first asked for.
	static readonly Dictionary<string, int> sIds = new Dictionary<string, int>();

	[SerializeField] Color mColor = Color.white;
	[SerializeField] Vector3 mScale = Vector3.one;
	[SerializeField] int mSpriteId;
	Mesh mMesh;

	public Color color { get { return mColor; } set { mColor = value; } }
	public Vector3 scale { get { return mScale; } set { mScale = value; Build(); } }
	public int spriteId { get { return mSpriteId; } set { mSpriteId = value; } }

	protected virtual void Awake()
	{
		mMesh = SpriteSupport.Attach(this);
		Build();
	}

	protected Mesh BuiltMesh
	{
		get
		{
			if (mMesh == null)
			{
				mMesh = new Mesh();
				Build();
			}
			return mMesh;
		}
	}

	public int GetSpriteIdByName(string name)
	{
		int id;
		if (!sIds.TryGetValue(name ?? "", out id))
		{
			id = sIds.Count;
			sIds[name ?? ""] = id;
		}
		return id;
	}

	public Bounds GetBounds()
	{
		return BuiltMesh.bounds;
	}

	protected void Build()
	{
		if (mMesh != null)
			mMesh.bounds = LocalBounds(new Vector3(Mathf.Abs(mScale.x), Mathf.Abs(mScale.y), 0f));
	}

	protected virtual Bounds LocalBounds(Vector3 size)
	{
		return new Bounds(Vector3.zero, size);
	}
}
