// Stand-in for the Unity engine: Camera (a component with no rendering).
namespace UnityEngine
{
    public sealed class Camera : Behaviour { }
}
