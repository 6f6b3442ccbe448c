// Stand-in for 2D Toolkit's tk2dTextMesh: holds text, colour and scale; Commit() writes changed text to the log, the only screen here.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	[SerializeField] string mText = "";
	string mCommitted;
	[SerializeField] Color mColor = Color.white;
	[SerializeField] Vector3 mScale = Vector3.one;
	[SerializeField] int mMaxChars = 16;
	Mesh mMesh;

	public string text { get { return mText; } set { mText = value; } }
	public Color color { get { return mColor; } set { mColor = value; } }
	public Vector3 scale { get { return mScale; } set { mScale = value; Build(); } }
	public int maxChars { get { return mMaxChars; } set { mMaxChars = value; } }

	public Mesh mesh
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

	protected virtual void Awake()
	{
		mMesh = SpriteSupport.Attach(this);
		Build();
	}

	public void Commit()
	{
		Build();
		if (mText != mCommitted)
		{
			mCommitted = mText;
			Debug.Log(name + ": " + mText);
		}
	}

	// One unit per character and per line, times scale, anchored at the middle.
	void Build()
	{
		if (mMesh == null)
			return;
		string[] lines = (mText ?? "").Split('\n');
		int columns = 0;
		foreach (string line in lines)
			columns = Mathf.Max(columns, line.Length);
		mMesh.bounds = new Bounds(Vector3.zero, new Vector3(columns * Mathf.Abs(mScale.x), lines.Length * Mathf.Abs(mScale.y), 0f));
	}
}
