/*
 * Holds tiles as child transforms. On request it moves each child Tile to the slot's position,
 * spreading extra children out by a small fixed offset.
 */
using UnityEngine;
using UnityEngine.UI;

public class Slot : MonoBehaviour
{
    public SlotType type;
    private Vector3 offset = new Vector3(0.02f, 0, -0.005f);

    public void MoveChildTilesToRow()
    {
        Debug.Log("Slot childCount: " + transform.childCount);

        // Slot should only have one tile, but just in case...
        for (int c = 0; c < transform.childCount; c++)
        {
            Tile tile = transform.GetChild(c).GetComponent<Tile>();
            if (tile != null)
            {
                // Child c goes to position + c * offset: the first lands on the slot, and the
                // second lands 0.02 along x and -0.005 along z.
                tile.MoveTo(transform.position + c * offset, 0.5f);
            }
        }
    }

}
