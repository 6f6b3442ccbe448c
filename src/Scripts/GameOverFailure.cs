/*
 * Each time the failure screen is enabled, one random entry from wittyText is shown.
 */
using UnityEngine;

public class GameOverFailure : MonoBehaviour {
    public string[] wittyText;
    public tk2dTextMesh wittyTextMesh;
	
	void OnEnable() {
        // Random.Range with int bounds excludes the maximum, so the index stays in range. An empty
        // array leaves the text unchanged.
        if (wittyText.Length > 0 && (bool)wittyTextMesh) {
            //Set random text
            wittyTextMesh.text = wittyText[Random.Range(0, wittyText.Length)];
            wittyTextMesh.Commit();
        }
	}
}
