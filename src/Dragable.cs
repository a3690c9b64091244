/*
 * Moves an object with the pointer between press and release and reports start, move and end to
 * listeners. A press records the offset between the object and the pointer so the grab point stays
 * under the cursor. Each drag step then places the object by one of three modes. Input is ignored
 * while dragging is disabled or a modal dialog is open, which DialogSystem's event tracks.
 */
using UnityEngine;

public class Dragable : MonoBehaviour 
{
	public enum Dragtype
	{
		normal,
		collider,
		plane
	}
	
	public delegate void OnDragStart(Dragable drag);
	public event OnDragStart onDragStart;
	
	public delegate void OnDrag(Dragable drag);
	public event OnDrag onDrag;

	public delegate void OnDragEnd(Dragable drag);
	public event OnDragEnd onDragEnd;
	
	private Dragtype mDragtype;
	
	private Vector3 mScreenPoint;
	private Vector3 mInputOffset;
	public Vector3 offset = Vector3.zero;

	/// <summary>
	/// The drag position at the press time
	/// </summary>
	private Vector3 startPos;
	/// <summary>
	/// The drag position at the release time
	/// </summary> 
	private Vector3 endPos;
	public Dragtype dragtype
	{
		get
		{
			return mDragtype;
		}
		set
		{
			mDragtype = value;
		}
	}
	private bool mEnable = true;
	
	private DialogSystem mDialogSystem;
	private Camera mCamera;
	public Vector3 inputOffset
	{
		get
		{
			return mInputOffset;
		}
	}

    // Use this for initialization
	void Start () 
	{
		startPos = this.transform.position;
		endPos = this.transform.position;
		if(mCamera == null)
		{
			mCamera = Camera.main;
		}
		mDialogSystem = DialogSystem.instance;
		if(mDialogSystem != null)
		{
			mDialogSystem.onModalityChanged += HandleModality;
			mModalityActive = mDialogSystem.modalityActive;
		}
	}
	
	void OnDestroy ()
	{
		if(mDialogSystem != null)
		{
			mDialogSystem.onModalityChanged -= HandleModality;
		}
	}

	public void SetCamera(Camera cam){
		mCamera = cam;
	}

	public bool isDragging
	{
		private set;
		get;
	}

	public Collider dragArea
	{
		set;
		get;
	}
	
	public Plane dragPlane
	{
		set;
		get;
	}

	public void cancelDrag()
	{
		// Ends the drag without raising onDragEnd; later drag and release calls are ignored until
		// a new press.
		this.endPos = this.transform.position;
		this.isDragging = false;
	}


	/// <summary>
	/// Public so other scripts, such as the collection scroller, can forward pointer events to it.
	/// </summary>
	public void OnMouseDown()
	{
		if(mEnable && !mModalityActive)
		{
			this.startPos = this.transform.position;
			this.endPos = this.transform.position;
			mScreenPoint = mCamera.WorldToScreenPoint(transform.position);
			// The grab offset at the object's screen depth; adding it back each step keeps the
			// object from jumping onto the cursor.
			mInputOffset = this.transform.position - mCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,Input.mousePosition.y , mScreenPoint.z));
			this.isDragging = true;
			FireOnDragStart();
		}
	}

	public void OnMouseDrag()
	{
        // isDragging makes drags and releases count only after an accepted press, so a press made
        // while a dialog was open never leads to an end event.
        if (mEnable && !mModalityActive && isDragging)
        {

			Vector3 pos = Input.mousePosition;
        	switch(mDragtype)
        	{
                case Dragtype.normal:
                {
                        // Keeps the object at the depth it had when pressed, moving it in the
                        // plane of the screen.
                        Vector3 curScreenPoint = new Vector3(pos.x, pos.y, mScreenPoint.z);
                        Vector3 curPosition = this.mCamera.ScreenToWorldPoint(curScreenPoint) + mInputOffset + offset;
                        this.transform.position = curPosition;
                        break;
                }

        		case Dragtype.collider:
        		{
        			Ray ray = mCamera.ScreenPointToRay(pos);
        			RaycastHit hitInfo;
        			// Pointer rays that miss dragArea within 20 units leave the object where it
        			// was.
        			if(dragArea.Raycast(ray,out hitInfo,20))
        			{
                        this.transform.position = ray.GetPoint(hitInfo.distance) + mInputOffset + offset;
        			}
        			break;
        		}
        		case Dragtype.plane:
        		{
        			Ray ray = mCamera.ScreenPointToRay(pos);
        			float dist;
        			if(dragPlane.Raycast(ray,out dist))
        			{
                        this.transform.position = ray.GetPoint(dist) + mInputOffset + offset;
        				// Of the three modes only this one raises onDrag.
        				FireOnDrag();
        			}
        			break;
        		}
        	}
        }
	}

	public void OnMouseUp()
	{
        if (mEnable && !mModalityActive && isDragging)
        {
			this.endPos = this.transform.position;
			
			this.isDragging = false;

			FireOnDragEnd();
		}
	}

	private bool mModalityActive;

	private void HandleModality (bool modalityActive)
	{
		mModalityActive = modalityActive;
	}

	public bool dragEnabled
	{
		get
		{
			return mEnable;
		}
		set
		{
			mEnable = value;
		}
	}

	public Vector3 startPosition
	{
		get
		{
			return startPos;
		}
	}

	public Vector3 endPosition
	{
		get
		{
			return endPos;
		}
	}

	private void FireOnDragStart()
	{
		if(this.onDragStart != null)
		{
			this.onDragStart(this);
		}
	}
	private void FireOnDrag()
	{
		if(this.onDrag != null)
		{
			this.onDrag(this);
		}
	}
	private void FireOnDragEnd()
	{
		if(this.onDragEnd != null)
		{
			this.onDragEnd(this);
		}
	}
}
