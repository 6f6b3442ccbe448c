/*
 * Scrolls a fixed credits text up the screen. While the player drags, the text follows the drag.
 * Otherwise it scrolls up by itself, either right after the screen is entered or once input has
 * paused for scrollTimeOut seconds, and jumps back to the bottom after passing maxY. Start must
 * run before Update because it commits the text, caches the transform, camera and bounds, and
 * calls AlignText to set minY and maxY. Every frame the y position is clamped between those two
 * limits, so a drag can never push the text off either end.
 */
using UnityEngine;

public class CreditsScreen : MonoBehaviour {
	
	public float scrollModifier = 0.2f;
	public float defaultScrollSpeed = 0.2f;
	
	public float scrollTimeOut = 1.0f;
	/// <summary>
	/// Set in OnEnable, so each return to this screen restarts the automatic scroll.
	/// </summary>
	private float enteredTime;
	
	public tk2dTextMesh creditsText;
	
	string creditsString = "Example Game Studio\n\nCREATIVE DIRECTOR\nAlex Sample\n\nDEVELOPMENT DIRECTOR\nJordan Example\n\nLEAD PROGRAMMER\nCasey Placeholder\n\nPROGRAMMERS\nMorgan Demo\nTaylor Sample\nRiley Example\n\nLEAD ARTIST\nJamie Placeholder\n\nLEAD 3D ARTIST\nDrew Demo\n\nDESIGNER\nAvery Sample\n\nAUDIO\nMusic and Sound Design by Example Audio Co\n\nSTUDIO CREATIVE DIRECTOR\nQuinn Example\n\nSENIOR ADVISOR\nSam Placeholder";
	
	Bounds textBounds;
	
	float minY;
	float maxY;
	
	Camera uiCamera;
	
	Transform creditsTextTransform;
	
	void Start () {
		creditsText.text = creditsString;
		creditsText.Commit();
		
		creditsTextTransform = creditsText.transform;
		
		uiCamera = Common.GUICamera();
		
		// Read after Commit, so the bounds measure the full credits string.
		textBounds = creditsText.renderer.bounds;
		
		AlignText();
	}
	
	void OnEnable() {
		enteredTime = Time.time;
	}
	
	void Update () {
		
		if(InputManager.Instance.avgVelocity.magnitude > 0)
		{
			float deltaY = InputManager.Instance.avgVelocity.y;
			
			// The sign of the drag is flipped when multi-touch input is disabled.
			if(!Input.multiTouchEnabled)
				deltaY = -deltaY;
			
			creditsTextTransform.Translate(0, deltaY * scrollModifier, 0);
			
		}
		else if(enteredTime + 0.1f > InputManager.Instance.lastInputTime || Time.time > scrollTimeOut + InputManager.Instance.lastInputTime)
		{
			// Reached when the last input came less than 0.1 s after entering, or more than
			// scrollTimeOut seconds ago.
			creditsTextTransform.Translate(0, defaultScrollSpeed * Time.deltaTime, 0);
			
			if(creditsTextTransform.position.y > maxY) {
				AlignText();
			}
		}
		
		Vector3 currentPosition = creditsTextTransform.position;
		
		currentPosition.y = Mathf.Clamp(currentPosition.y, minY, maxY);
		
		creditsTextTransform.position = currentPosition;
	}
		
	void AlignText() {
		// Puts the text at the bottom centre of the screen, at half the camera's far clip depth.
		Vector3 minPosition = uiCamera.ScreenToWorldPoint(new Vector3(Screen.width/2, 0, uiCamera.farClipPlane/2));
		creditsTextTransform.position = minPosition;
		
		minY = minPosition.y;
		
		Vector3 maxPosition = uiCamera.ScreenToWorldPoint(new Vector3(Screen.width/2, Screen.height, uiCamera.farClipPlane/2));
		// The top limit is the screen's top edge plus the text's height, so the scroll stops only
		// once the whole text has moved past the top.
		maxY = maxPosition.y + textBounds.size.y;
	}
}
