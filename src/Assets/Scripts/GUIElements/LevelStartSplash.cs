/*
 * Plays the splash before a level: an intro line for initialTime, then each countdown text in turn
 * for timePerDisplay. Each one fades out and grows toward scaleTo during its last animateTime.
 * Activate fills in the intro, hides every text and restarts the DisplayTexts coroutine. When the
 * sequence ends, the coroutine calls Game.Instance.EndIntroCountdown and deactivates this object.
 * Deactivate stops the coroutine, which skips that end call.
 */
using UnityEngine;
using System.Collections;

public class LevelStartSplash : MonoBehaviour
{
    public GameObject[] countDownTexts;
    public GameObject introText;
    public string collectText;
    private float startTime;
    public float timePerDisplay = 2f;
    public float initialTime = 2f;
    public float animateTime = 0.25f;
    public float scaleTo = 1.1f;

    void Awake()
    {
        // Turns typed backslash-n pairs into real line breaks, so a single-line value can show as
        // several lines.
        collectText = collectText.Replace("\\n", "\n");
        // Keeps the fade window from being longer than a text's display time.
        animateTime = Mathf.Clamp(animateTime, 0, timePerDisplay);
    }

    public void Activate()
    {
        if (introText)
        {
            tk2dTextMesh introSplash = introText.GetComponent<tk2dTextMesh>();
            if (ChapterManager.Instance.GetCurrentChapter().isSurvival) {
              introSplash.text = "尽量活下来吧！";
            } else {
              // collectText gets the remaining wave count as {0} and the one-based level number as
              // {1}.
              introSplash.text = string.Format(collectText, 
                                               Game.Instance.gameMode.RemainingWaves(),
                                               ChapterManager.Instance.CurrentPlayedLevelID() + 1); 
            }
            introSplash.Commit();
        }

        // Disable all.
        DisableAllText();
              
        // Stopping first keeps a repeated Activate from running two sequences at once.
        StopAllCoroutines();
        StartCoroutine(DisplayTexts());
    }

    public void Deactivate()
    {
        StopAllCoroutines();
        DisableAllText();
    }

    private void DisableAllText()
    {
        for (int i = 0; i < countDownTexts.Length; i++)
        {
            countDownTexts[i].SetActiveRecursively(false);
        }

        if (introText)
        {
            introText.SetActiveRecursively(false);
        }
    }

    private IEnumerator DisplayTexts()
    {
        startTime = Time.time;
        int textIndex = 0;
        int maxLength = countDownTexts.Length;

        tk2dTextMesh currentText = null;
        // Set-up intro text.
        if (introText)
        {
            currentText = introText.GetComponent<tk2dTextMesh>();
            introText.SetActiveRecursively(true);
            Init(currentText);            
        }
        
        // For example, with initialTime 2, timePerDisplay 2 and three countdown texts, the intro
        // shows for 0-2 s and the texts for 2-4, 4-6 and 6-8 s. Then textIndex reaches 4 and the
        // loop ends.
        float switchTime = startTime + initialTime;
        
        while (textIndex <= maxLength)
        {
            // A switch does not yield, so after a long frame several switches can happen within
            // one frame.
            if (Time.time > switchTime)
            {
                if (textIndex > 0)
                {
                    countDownTexts[textIndex - 1].SetActiveRecursively(false);
                } else if (introText) {
                    introText.SetActiveRecursively(false);
                }
                
                textIndex++;
                
                switchTime += timePerDisplay;
                if (textIndex <= maxLength)
                {
                    countDownTexts[textIndex - 1].SetActiveRecursively(true);
                    currentText = countDownTexts[textIndex - 1].GetComponent<tk2dTextMesh>();
                    Init(currentText);
                }
            } else {
                float timeTillSwitch = switchTime - Time.time;
                if (timeTillSwitch < animateTime && currentText != null)
                {
                    Color newColor = currentText.color;
                    // Over the last animateTime before a switch, alpha goes from 1 to 0 and scale
                    // from 1 to scaleTo. With animateTime 0.25 and 0.1 s left, t is 0.6: alpha
                    // becomes 0.4, and scale becomes 1.06 for a scaleTo of 1.1.
                    newColor.a = Mathf.Lerp(1f, 0f, 1f -(timeTillSwitch / animateTime));
                                       
                    currentText.color = newColor;
                    currentText.scale = Vector3.one * Mathf.Lerp(1f, scaleTo, 1f - (timeTillSwitch / animateTime));  
                    currentText.Commit();
                }

                yield return null;
            }
        }

        Game.Instance.EndIntroCountdown();
        gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Resets a text to opaque white at normal scale, which undoes the fade left from its earlier
    /// display.
    /// </summary>
    private void Init(tk2dTextMesh textMesh)
    {
        Color newColor = Color.white;
        newColor.a = 1f;
        textMesh.color = newColor;
        textMesh.scale = Vector3.one;
        textMesh.Commit();
    }
}
