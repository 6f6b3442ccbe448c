// Stand-in for UnityEngine's LayerMask: a bit mask, and the project's fixed table of layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] sNames = new string[32];
        static LayerMask()
        {
            sNames[0] = "Default"; sNames[1] = "TransparentFX"; sNames[2] = "Ignore Raycast"; sNames[4] = "Water";
            sNames[8] = "GUI"; sNames[9] = "Targets"; sNames[10] = "LightSaber"; sNames[11] = "Friendly";
        }
        public int value { get; set; }
        public static int NameToLayer(string layerName) => System.Array.IndexOf(sNames, layerName);
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
        public static implicit operator int(LayerMask mask) => mask.value;
    }
}
