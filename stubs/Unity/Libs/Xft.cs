// Plain stand-in of the Xft weapon-trail library for this project. src only imports the namespace;
// the trail component is here so that it exists. It draws nothing and does nothing.
using UnityEngine;

namespace Xft
{
    public class XWeaponTrail : MonoBehaviour
    {
    }
}
