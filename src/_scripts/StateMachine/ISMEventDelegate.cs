// Anything registered with StateMachine.RegisterEventDelegate.  Each call returns true
// when the event was handled.
public interface ISMEventDelegate
{
	// an event posted to this delegate by name, with no event name
	bool OnPost(SMEvent ev);
	
	// a named event posted to this delegate
	bool OnPostedEvent(SMEvent ev);
	
	// an event sent to every delegate until one handles it
	bool OnBroadcaseEvent(SMEvent ev);
}
