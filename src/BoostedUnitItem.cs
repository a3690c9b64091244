/*
 * Holds a tile container and a unit name label for one boosted unit entry.
 */
using UnityEngine;
using TMPro;

public class BoostedUnitItem : MonoBehaviour
{
	public Transform tileHolder;
	public TextMeshProUGUI unitName;
}
