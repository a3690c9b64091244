using UnityEngine;

/// <summary>
/// The camera slider handle of the match scene. MatchSceneController moves it out of view while a
/// tile is dragged and back when the drag ends.
/// </summary>
public class CameraSlider : MonoBehaviour
{
}
