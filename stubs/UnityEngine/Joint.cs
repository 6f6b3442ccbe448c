// Stand-in for UnityEngine's joints: the connected body is kept; no constraint is solved.
namespace UnityEngine
{
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }
    public class HingeJoint : Joint { }
    public class FixedJoint : Joint { }
    public class CharacterJoint : Joint { }
}
