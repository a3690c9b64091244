using System.Collections;
using UnityEngine;

/// <summary>
/// A UI item that can be dropped on a UISlot. The slot reparents it and eases it into place.
/// </summary>
public class UIDrag : MonoBehaviour
{
    private Coroutine mMove;

    /// <summary>
    /// Eases the item to localPos under its parent over time seconds; a new move replaces a running
    /// one.
    /// </summary>
    public void MoveToLocal(Vector3 localPos, float time)
    {
        if (mMove != null)
        {
            StopCoroutine(mMove);
        }
        mMove = StartCoroutine(doMove(localPos, time));
    }

    private IEnumerator doMove(Vector3 localPos, float time)
    {
        yield return ValmeniaTween.moveToLocal(transform, localPos, time, ValmeniaTweenCurve.cosine);
        mMove = null;
    }
}
