using UnityEngine;

// Carried by an orb flying to the force gauge: the charge it adds when it arrives.
public class OrbToGaugeData : MonoBehaviour
{
	public float charge;
}
