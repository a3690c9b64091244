/*
 * A ScrollRect for use inside another scroll view. At the start of each drag it checks the first
 * drag delta. If the gesture runs mostly along an axis this rect cannot scroll, begin, drag and
 * end go to the serialized parent ScrollRect (and its ViewSnapHandler, if present) rather than to
 * this rect. The route field holds that choice for the length of the drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
public class ScrollRectNested : ScrollRect {
 
    [HeaderAttribute("Additional Fields")]
    [SerializeField]
    private ScrollRect parentScrollRect;
    bool route;
    public override void OnInitializePotentialDrag(PointerEventData eventData) {
       
        if (parentScrollRect != null) {
            // The parent also receives the potential-drag setup, so it is ready if the drag is
            // later handed to it.
            parentScrollRect.OnInitializePotentialDrag(eventData);
        }
 
        base.OnInitializePotentialDrag(eventData);
    }
    public override void OnBeginDrag(PointerEventData eventData) {

        // With horizontal scrolling off, a delta of (10, 3) routes the drag to the parent because
        // 10 > 3. Equal magnitudes never route.
        if (!horizontal && Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y))
            route = true;
        else if (!vertical && Mathf.Abs (eventData.delta.x) < Mathf.Abs (eventData.delta.y))
            route = true;
        else
            route = false;

        if (route)
        {
            
            // The snap handler is told about the drag before the parent ScrollRect gets
            // OnBeginDrag.
            if (parentScrollRect != null && parentScrollRect.GetComponent<ViewSnapHandler>() != null)
            {
                parentScrollRect.GetComponent<ViewSnapHandler>().StartDrag();
            }
            if(parentScrollRect != null) {
                parentScrollRect.OnBeginDrag(eventData);
            }
        }
        else {
            base.OnBeginDrag(eventData);
        }
    }
 
    public override void OnDrag(PointerEventData eventData) {
        // Follows the choice made in OnBeginDrag; with no parent set, routed drags do nothing.
        if (route)
        {
            if (parentScrollRect != null)
            {
                parentScrollRect.OnDrag(eventData);
            }
        }
        else
        {
            base.OnDrag(eventData);
        }
    }
 
    public override void OnEndDrag(PointerEventData eventData) {
        if (route)
        {
            if (parentScrollRect != null && parentScrollRect.GetComponent<ViewSnapHandler>() != null)
            {
                parentScrollRect.GetComponent<ViewSnapHandler>().EndDrag();
            }
            if (parentScrollRect != null)
            {
                parentScrollRect.OnEndDrag(eventData);
            }
        }
        else
        {
            base.OnEndDrag(eventData);
        }
        // Clearing route means the next drag decides again from its own delta.
        route = false;
    }
}
