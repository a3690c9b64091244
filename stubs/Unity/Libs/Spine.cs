// Plain stand-in of the Spine runtime (Spine and Spine.Unity) for this project: the members that
// src calls. It logs what it is asked to play and does nothing else; nothing is animated.
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class AnimationState
    {
        public float TimeScale { get; set; } = 1f;

        public void SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Debug.Log("Spine stand-in: SetAnimation(" + trackIndex + ", " + animationName + ", loop " + loop + ")");
        }
    }
}

namespace Spine.Unity
{
    /// <summary>
    /// A skeleton drawn as a UI graphic; its AnimationState only logs.
    /// </summary>
    public class SkeletonGraphic : MaskableGraphic
    {
        public Spine.AnimationState AnimationState { get; } = new Spine.AnimationState();
    }
}
