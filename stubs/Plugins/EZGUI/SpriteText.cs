// Stand-in for EZ GUI's SpriteText: holds its text and character size.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public string text = "";
	public float characterSize = 1f;

	public string Text { get { return text; } set { text = value; } }

	public void SetCharacterSize(float size)
	{
		characterSize = size;
	}
}
