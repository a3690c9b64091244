using UnityEngine;

/// <summary>
/// Engine controller slot for abilities. Engine adds it with the other controllers; no ability
/// logic runs on the client yet, so it holds nothing.
/// </summary>
public class AbilityController : MonoBehaviour
{
}
