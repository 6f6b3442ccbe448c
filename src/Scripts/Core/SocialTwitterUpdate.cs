using UnityEngine;

// Hook for game status twitter updates (Game adds and removes it).
public class SocialTwitterUpdate : MonoBehaviour {
}
