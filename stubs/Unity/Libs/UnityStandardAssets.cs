// Plain stand-in of Unity's Standard Assets (CrossPlatformInput, Utility) for this project: the
// types that src names. AutoMoveAndRotate is a component that src only switches on and off; it
// moves nothing. src only imports CrossPlatformInput, whose manager is here so the namespace exists.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
    }
}

namespace UnityStandardAssets.Utility
{
    public class AutoMoveAndRotate : MonoBehaviour
    {
    }
}
