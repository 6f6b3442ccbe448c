using UnityEngine;
using System.Collections;

public class Instantiate_Loading : MonoBehaviour {

	// Use this for initialization
	void Start () {
        StartCoroutine(Instantiate_StateMachine());
	}
	
    /// <summary>
    /// Creates the state machine instance, then waits one frame before ending.
    /// </summary>
    IEnumerator Instantiate_StateMachine()
    {
        StateMachine.MainInstance();
        //Yield one frame
        yield return null;
         
    }
}
