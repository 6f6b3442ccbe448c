using UnityEngine;

// add component to colliders that should count for a cut in the model
public class TargetModelColliderListener : MonoBehaviour {

    const string kLightSaberCollision = "collision";

    public TargetModel model;

    public TargetModel.ModelPartInfo partInfo;

    void AddCut(string colliderName) {
        // Only a collider named "collision" registers a cut; hits are ignored until both model and
        // partInfo are assigned.
        if (colliderName == kLightSaberCollision && model != null && partInfo != null) {
            model.AddCut(partInfo);
        }
    }

    void OnTriggerEnter(Collider other) {
        AddCut(other.name);
    }
}
