/// <summary>
/// Marker with no members; only the presence of this type matters.
/// </summary>
public class IgnoreCostume : UnityEngine.MonoBehaviour
{
    // If this is attached to a game object,
    // when the CostumeManager swaps out costumes, it will not disable or enable
    // this object.

}
