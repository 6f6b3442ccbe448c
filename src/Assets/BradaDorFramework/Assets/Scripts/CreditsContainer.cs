/*
 * Fills one credits list entry from a string where an optional "~T" suffix marks a title line and
 * sets the font size to match.
 */
using UnityEngine;

public class CreditsContainer : UIListItemContainer {
	public SpriteText creditsText;
	
    protected override void Awake() {
		base.Awake();
	}
	
	public override void Start() {
		base.Start();
	}
	
	public void SetData(string inCreditsText)
	{
		if(creditsText)
		{
			// "Name~T" gives size 12 and "Name~X" gives 9. A string with no '~', or with two or
			// more, gives 7. Only the text before the first '~' is shown.
			string[] temp = inCreditsText.Split('~');
			if(temp.Length == 2)
			{
				//Handle Titles
				if(temp[1] == "T")
					creditsText.SetCharacterSize(12f);
				else
					creditsText.SetCharacterSize(9f);
			}
			else
			{
				creditsText.SetCharacterSize(7f);
			}
			
			creditsText.Text = temp[0];
		}
	}
}
