using System.Collections;
using UnityEngine;

/// <summary>
/// The match camera. It moves between two poses: the player's view (currentT 0) and the
/// opponent's view (currentT 1), and tells listeners each time its pose changes. The poses are
/// the serialized transforms; without them only currentT moves.
/// </summary>
public class CameraController : MonoBehaviour
{
    public delegate void OnPoseChanged();
    public event OnPoseChanged onPoseChanged;

    public Transform playerPose;
    public Transform opponentPose;
    public float moveTime = 0.5f;

    /// <summary>
    /// While true the camera keeps the view it was given by hand and the turn views do not move it.
    /// </summary>
    public bool enableOverride;

    public float currentT { get; private set; }

    public bool cameraAnimationRunning { get; private set; }

    /// <summary>
    /// True from the start of ViewToOpponent until the next ViewToPlayer starts.
    /// </summary>
    public bool isOpponentView { get; private set; }

    public IEnumerator ViewToPlayer()
    {
        return moveTo(0f, false);
    }

    public IEnumerator ViewToOpponent()
    {
        return moveTo(1f, true);
    }

    /// <summary>
    /// A move that is stopped halfway leaves cameraAnimationRunning set until the next move ends.
    /// </summary>
    private IEnumerator moveTo(float target, bool opponent)
    {
        isOpponentView = opponent;
        if (enableOverride)
        {
            yield break;
        }

        cameraAnimationRunning = true;
        float start = currentT;
        float t = 0f;
        while (moveTime > 0f && t < 1f && !Mathf.Approximately(start, target))
        {
            setPose(Mathf.Lerp(start, target, (1f - Mathf.Cos(t * Mathf.PI)) * 0.5f));
            yield return null;
            t += Time.deltaTime / moveTime;
        }
        setPose(target);
        cameraAnimationRunning = false;
    }

    private void setPose(float t)
    {
        currentT = t;
        if (playerPose != null && opponentPose != null)
        {
            transform.position = Vector3.Lerp(playerPose.position, opponentPose.position, t);
            transform.rotation = Quaternion.SlerpUnclamped(playerPose.rotation, opponentPose.rotation, t);
        }
        if (onPoseChanged != null)
        {
            onPoseChanged();
        }
    }
}
