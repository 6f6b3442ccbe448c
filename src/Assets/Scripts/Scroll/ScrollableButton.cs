using UnityEngine;
using System.Collections;

//  A button inside a ScrollableContainer: the container decides between a press and a scroll and tells the button
public class ScrollableButton : MonoBehaviour
{
    public delegate void ButtonHandler(ScrollableButton b);
    public event ButtonHandler ButtonPressedEvent;
    public event ButtonHandler ButtonPressedDoneEvent;

    public float pressedScale = 0.95f;
    public float pressTime = 0.1f;      //  how long the button shows pressed before ButtonPressedDoneEvent

    private bool isDown;
    private Vector3 upScale;

    //  Touched and held: show it pressed
    public void ButtonDown()
    {
        if(isDown)
        {
            return;
        }
        isDown = true;
        upScale = transform.localScale;
        transform.localScale = upScale * pressedScale;
    }

    //  The touch turned into a scroll: back to normal, no press
    public void ButtonUp()
    {
        if(!isDown)
        {
            return;
        }
        isDown = false;
        transform.localScale = upScale;
    }

    public void QuickButtonPress()
    {
        ButtonDown();
        if(ButtonPressedEvent != null)
        {
            ButtonPressedEvent(this);
        }
        StartCoroutine(PressDone());
    }

    private IEnumerator PressDone()
    {
        float endTime = Time.realtimeSinceStartup + pressTime;
        while(Time.realtimeSinceStartup < endTime)
        {
            yield return null;
        }
        ButtonUp();
        if(ButtonPressedDoneEvent != null)
        {
            ButtonPressedDoneEvent(this);
        }
    }
}
