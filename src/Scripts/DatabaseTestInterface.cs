/*
 * Declares an empty Unity MonoBehaviour component with no fields or methods.
 */
using UnityEngine;



public class DatabaseTestInterface : MonoBehaviour 
{

};
