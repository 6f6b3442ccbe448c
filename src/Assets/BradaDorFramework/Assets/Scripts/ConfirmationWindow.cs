/*
 * Shows a message on a text mesh and rebuilds the mesh only when the text actually changes.
 */
using UnityEngine;

public class ConfirmationWindow : MonoBehaviour {
    public tk2dTextMesh text;
	
	public void SetText(string newText) {
		if (text.text != newText) {
			text.text = newText;
			text.Commit();
		}
	}
}
