using UnityEngine;

/* Basic script that has to be dragged and droped on a UIButton.
 * You provide the UIButton and Sprite Text.
 * 
 * You have the Set Methods that let you change the button's functionalities and textual representation.
 * */

public class ObsaLorLink : MonoBehaviour
{

    public UIButton uncapLinkButton;
    public SpriteText uncapLinkText;
    public string uncapLink = "http://www.promo-site.example";
    
    void Start()
    {
        if (uncapLinkButton != null)
        {
            uncapLinkButton.scriptWithMethodToInvoke = this;
            uncapLinkButton.name = "UncapLinkButton";
            uncapLinkButton.methodToInvoke = "UncapLinkButtonPressed";
            uncapLinkButton.whenToInvoke = POINTER_INFO.INPUT_EVENT.RELEASE;
        }
    }

    public void SetLink(string link)
    {
        uncapLink = link;
    }

    /// <summary>
    /// uncapLinkText must be assigned before this is called; unlike Start, there is no null check
    /// here.
    /// </summary>
    public void SetText(string text)
    {
        uncapLinkText.Text = text;
    }

    private void UncapLinkButtonPressed()
    {
        Application.OpenURL(uncapLink);
    }
}
