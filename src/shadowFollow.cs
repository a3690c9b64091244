using UnityEngine;

/// <summary>
/// Tracks the target on the parent's ground plane while keeping the starting offset.
/// </summary>
public class shadowFollow : MonoBehaviour
{
    public Transform target;
    private Transform parentTransform;
    private Vector3 offset;

    void Start()
    {
        parentTransform = transform.parent;
        if (parentTransform == null)
        {
            offset = Vector3.zero;
            return;
        }

        // work out the offset in the parent local space
        offset = parentTransform.InverseTransformPoint(target.position) - transform.localPosition;
    }

    void LateUpdate()
    {
        if (parentTransform) {
            // work out where the target should be in the parent local space
            Vector3 tarPos = parentTransform.InverseTransformPoint(target.position);
            // Drops the target's height so the shadow stays level with the parent.
            tarPos.y = 0;
            // Then just apply the new local value with the original offset
            transform.localPosition = tarPos - offset;
        }
        
    }
}
