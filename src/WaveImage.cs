using UnityEngine;

/// <summary>
/// The wave-topped experience fill of the upgrade screen. dividePos is where, as a share of the
/// fill's height (0..1), the experience the unit already had ends and the gain begins.
/// </summary>
public class WaveImage : MonoBehaviour
{
    public float dividePos;
}
