/*
 * Turns the first touch, or the left mouse button when there are no touches, into begin, update,
 * end and cancel callbacks. Update must run once per frame. Every callback receives the same
 * InputData object, whose position is overwritten in place. While the input is held and line
 * recording is on, each frame's position is also appended to the point list.
 */
using UnityEngine;

// Reads the player's touch (or mouse on desktop) for the weapon and reports begin/update/end/cancel.
public class WeaponInput
{
	public class InputData
	{
		public Vector3 position;
	}

	public delegate void InputDelegate( WeaponInput e, InputData d );

	InputDelegate mInputBegin = null;
	InputDelegate mInputUpdate = null;
	InputDelegate mInputEnd = null;
	InputDelegate mInputCanceled = null;

	InputData mData = new InputData();
	Vector3 mInputPos = Vector3.zero;
	bool mIsInputDown = false;
	LayerMask mLineLayer;
	bool mLineEnabled = false;
	MTools.MArray<Vector3> mLinePoints = new MTools.MArray<Vector3>( 32 );

	public void InitLineRenderer( LayerMask layer )
	{
		mLineLayer = layer;
		mLineEnabled = true;
		mLinePoints.clear();
	}

	public void SetInputBeginDelegate( InputDelegate d ) { mInputBegin = d; }
	public void SetInputUpdateDelegate( InputDelegate d ) { mInputUpdate = d; }
	public void SetInputEndDelegate( InputDelegate d ) { mInputEnd = d; }
	public void SetInputCanceledDelegate( InputDelegate d ) { mInputCanceled = d; }

	public bool IsInputDown()
	{
		return mIsInputDown;
	}

	// Screen position in pixels of the current (or last) input.
	public Vector3 GetInputPos()
	{
		return mInputPos;
	}

	public void Update()
	{
		bool isDown;
		bool isCanceled = false;
		bool hasPos = true;
		Vector3 pos;

		if( Input.touchCount > 0 )
		{
			Touch touch = Input.touches[ 0 ];
			pos = new Vector3( touch.position.x, touch.position.y, 0 );
			isCanceled = touch.phase == TouchPhase.Canceled;
			// Ended and Canceled both count as released; only Canceled selects the cancel
			// callback.
			isDown = !isCanceled && touch.phase != TouchPhase.Ended;
		}
		else
		{
			isDown = Input.GetMouseButton( 0 );
			// On the release frame the mouse position is still read, so the end callback gets the
			// point where the button came up.
			hasPos = isDown || Input.GetMouseButtonUp( 0 );
			pos = Input.mousePosition;
			pos.z = 0;
		}

		// The position is updated only while the input is down or on its release frame, so
		// GetInputPos keeps the last input position afterwards.
		if( hasPos && ( isDown || mIsInputDown ) )
		{
			mInputPos = pos;
			mData.position = pos;
		}

		if( isDown )
		{
			if( mLineEnabled )
			{
				mLinePoints.addObject( mInputPos );
			}

			if( !mIsInputDown )
			{
				mIsInputDown = true;
				SendInput( mInputBegin );
			}
			else
			{
				SendInput( mInputUpdate );
			}
		}
		else if( mIsInputDown )
		{
			mIsInputDown = false;
			mLinePoints.clear();
			SendInput( isCanceled ? mInputCanceled : mInputEnd );
		}
	}

	void SendInput( InputDelegate d )
	{
		if( d != null )
		{
			d( this, mData );
		}
	}
}
