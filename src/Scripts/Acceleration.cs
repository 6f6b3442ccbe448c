/*
 * Adds a Rigidbody on wake, then each physics step while game time runs, accelerates every child
 * that has children of its own downward by the game mode's extra gravity.
 */
using UnityEngine;

public class Acceleration : MonoBehaviour
{
    Vector3 gravityVector; 
	
    void Awake()
    {
		gameObject.AddComponent<Rigidbody>();
        // Without a game mode the vector stays zero, so no force is applied.
        if (Game.Instance.gameMode != null)
        {
            gravityVector = new Vector3(0, -Game.Instance.gameMode.additionalDeadGravity, 0);
        }
    }

    void FixedUpdate()
    {
        if (GameTime.timeScale == 0f)
        {
            return;
        }
        float deltaTime = Game.RealTimeScaleDelta;
        Vector3 adjustedForce = gravityVector * deltaTime;

        foreach (Transform child in this.transform)
        {
            if (child.childCount > 0)
                child.rigidbody.AddForce(adjustedForce, ForceMode.Acceleration);
        }
    }
}
