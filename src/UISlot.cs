using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drop target that takes a UIDrag item, reparents it and reports it to listeners.
/// </summary>
public class UISlot : MonoBehaviour, IDropHandler
{
	public delegate void OnDropped(UISlot slot, UIDrag item);
    public event OnDropped onDropped;

    public void OnDrop(PointerEventData eventData)
    {
        // pointerDrag is read before the UIDrag check, so a drop with no dragged object throws
        // here.
        Debug.Log("-----------UI DROP------------" + eventData.pointerDrag.name);

		// Expect the thing on the other end to have this component.
		UIDrag item = eventData.pointerDrag.GetComponent<UIDrag>();

		if (item)
		{
			// Reparent first so the zero target below is the slot's own centre.
			GameObject other = eventData.pointerDrag;

			// Move the dropped item into our slot.
			other.transform.SetParent(transform);

			// Move the other item into place with an animation
			item.MoveToLocal(Vector3.zero, 0.5f);

			// Notify interested parties that we did a thing.
			if (onDropped != null)
				onDropped(this, item);
		}
    }
}
