/*
 * Shows the user's cash, keys and the currency display in a HUD counter that follows the saved
 * totals. Update polls the user every frame unless paused, and rewrites a text only when its value
 * differs from the one last shown. AddCash and AddKey raise the shown values directly. Instance
 * holds the most recently awakened copy and is cleared on destroy. MoveTo slides the counter with
 * iTween.
 */
using UnityEngine;
using System.Collections;

public class NumRoll : MonoBehaviour
{
    public static NumRoll Instance { get; private set; }

    // For the "Items" ChapterItem type, it really represents the hi-score.
    public tk2dTextMesh currencyDisplay;
    public tk2dTextMesh cashDisplay;
    public tk2dTextMesh keyDisplay;

    private int lastCashValue;
    private int lastKeyValue;
    private int lastCurrencyValue;

    private GameObject myGameObject;
    private Transform myTransform;
    /// <summary>
    /// Reused by every MoveTo; only its position entry changes per call.
    /// </summary>
    private Hashtable moveHash = new Hashtable();
    private bool pauseUpdating = false;

    private void Awake()
    {
        Instance = this;

        iTween.Init(gameObject);

        myGameObject = gameObject;
        myTransform = transform;

        moveHash["easetype"] = iTween.EaseType.linear;
        // The move is speed-based, so a longer distance takes longer.
        moveHash["speed"] = 1.0f;
        // Lets the move play even while Time.timeScale is 0.
        moveHash["ignoretimescale"] = true;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void Update()
    {
        if (pauseUpdating)
        {
            return;
        }

        SetNumRollText();
    }

    private void SetNumRollText()
    {
        UpdateCash();
        UpdateKeys();
        UpdateCurrency();
    }

    public void MoveTo(Vector3 position)
    {
        if (myTransform.position == position)
            return;

        // z is set at once, so only x and y are animated.
        if (myTransform.position.z != position.z)
        {
            myTransform.position = new Vector3(
                    myTransform.position.x,
                    myTransform.position.y,
                    position.z);
        }

        moveHash["position"] = position;
        iTween.MoveTo(myGameObject, moveHash);
    }

    public void PauseUpdating(bool toPause)
    {
        pauseUpdating = toPause;
    }

    public void UpdateAll()
    {
        UpdateCash();
        UpdateCurrency();
        UpdateKeys();
    }

    public void AddCash(int cashToAdd)
    {
        // Changes only the shown count. Unless PauseUpdating(true) is in effect, the next Update
        // resets it to the saved total when the two differ.
        lastCashValue += cashToAdd;
        if (cashDisplay != null)
        {
            cashDisplay.text = lastCashValue.ToString();
            cashDisplay.Commit();
        }
    }

    public void AddKey()
    {
        lastKeyValue++;
        if (keyDisplay != null)
        {
            keyDisplay.text = lastKeyValue.ToString();
            keyDisplay.Commit();
        }
    }

    public void UpdateCash()
    {
        int newValue = User.MainUser().GetSoftCurrency();

        // The last values start at 0, so a saved total of 0 never rewrites the text, and the
        // display keeps its initial text.
        if (lastCashValue != newValue)
        {
            if (cashDisplay != null)
            {
                cashDisplay.text = newValue.ToString();
                cashDisplay.Commit();
            }

            lastCashValue = newValue;
        }
    }

    public void UpdateKeys()
    {
        int newValue = User.MainUser().GetTotalUserKeys();

        if (lastKeyValue != newValue)
        {
            if (keyDisplay != null)
            {
                keyDisplay.text = newValue.ToString();
                keyDisplay.Commit();
            }

            lastKeyValue = newValue;
        }
    }

    public void UpdateCurrency()
    {
        int currencyValue = User.MainUser().GetHardCurrency();
        if (lastCurrencyValue != currencyValue)
        {
            if (currencyDisplay != null)
            {
                currencyDisplay.text = currencyValue.ToString();
                currencyDisplay.Commit();
            }

            lastCurrencyValue = currencyValue;
        }
    }
}
