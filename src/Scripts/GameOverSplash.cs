/*
 * Runs a timed countdown over countDownTexts. Activate hides every text and restarts the
 * DisplayTexts coroutine. That coroutine shows each text in turn, fading and enlarging it just
 * before its switch time. After the last text it deactivates this object and sends "QuitGame" to
 * the GUI manager. Deactivate stops the coroutine and hides the texts.
 */
using UnityEngine;
using System.Collections;

public class GameOverSplash : MonoBehaviour {
    public GameObject[] countDownTexts;
    public float timePerDisplay = 2.0f;
    public float initialTime = 2.0f;
    public float animateTime = 0.25f; //This must be shorter than timePerDisplay
    public float scaleTo = 1.1f;
    public GameObject introText;


    private float startTime;

	
	void Awake() {
        // Keeps the fade window no longer than one display slot. With timePerDisplay 2 and
        // animateTime 3, animateTime becomes 2.
        animateTime = Mathf.Clamp(animateTime, 0.0f, timePerDisplay);
    }

    public void Activate() {
        DisableAllText();

        StopAllCoroutines();
        StartCoroutine(DisplayTexts());
    }

    public void Deactivate() {
        StopAllCoroutines();
        DisableAllText();
    }

    private void DisableAllText() {
        for (int i = 0; i < countDownTexts.Length; i++) {
            countDownTexts[i].SetActiveRecursively(false);
        }

        if ((bool)introText) {
            introText.SetActiveRecursively(false);
        }
    }
	
    
    private IEnumerator DisplayTexts() {
        startTime = Time.time;
        int textIndex = 0;
        int maxLength = countDownTexts.Length;

        var currentText = countDownTexts[0].GetComponent<tk2dTextMesh>();
        if (currentText != null)
        {
            currentText.gameObject.SetActiveRecursively(true);
            Init(currentText);
        }

        // The first text stays for initialTime and each later one for timePerDisplay. With the
        // defaults, switches happen 2, 4 and 6 seconds after the start.
        float switchTime = startTime + initialTime;

        while (textIndex < maxLength)
        {
            if (Time.time > switchTime)
            {
                countDownTexts[textIndex].SetActiveRecursively(false);

                textIndex += 1;
                switchTime += timePerDisplay;

                // Once the last text is hidden, nothing new is shown and the loop exits.
                if (textIndex < maxLength)
                {
                    countDownTexts[textIndex].SetActiveRecursively(true);
                    currentText = countDownTexts[textIndex].GetComponent<tk2dTextMesh>();
                    Init(currentText);
                }
            }
            else
            {
                var timeTillSwitch = switchTime - Time.time;
                if (timeTillSwitch < animateTime && currentText != null)
                {
                    var newColor = currentText.color;
                    // The progress value 1 - timeTillSwitch/animateTime runs from 0 to 1 during
                    // the final animateTime seconds. With 0.125 s left and animateTime 0.25, alpha
                    // is 0.5 and scale is 1.05.
                    newColor.a = Mathf.Lerp(1.0f, 0.0f, 1.0f - timeTillSwitch / animateTime);
                    currentText.color = newColor;
                    currentText.scale = Vector3.one * Mathf.Lerp(1.0f, scaleTo, 1.0f - timeTillSwitch / animateTime);
                    currentText.Commit();
                }
                yield return null;
            }
        }

        gameObject.SetActiveRecursively(false);
        GUIManager.Instance.SendMessage("QuitGame");
    }

    private void Init(tk2dTextMesh textMesh)
    {
        // Resets the colour to opaque red and the scale to 1, undoing any fade left on this mesh
        // by an earlier run.
        var newColor = Color.red;
        newColor.a = 1;
        textMesh.color = newColor;
        textMesh.scale = Vector3.one;
        textMesh.Commit();
    }
}
