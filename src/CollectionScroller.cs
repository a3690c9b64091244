/*
 * Scrolls a row of tiles sideways under mouse drags. A flick coasts and then eases back into
 * bounds, and upward pulls or taps go to the tile under the pointer. Pointer points come from
 * casting the mouse ray onto a plane through the scroller. OnMouseDown resets the state, and
 * OnMouseDrag decides once per press between scrolling and dragging a tile. OnMouseUp then taps a
 * tile, starts a slide from the averaged recent speeds, or ends the tile drag. onScroll fires on
 * each container move.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollectionScroller : MonoBehaviour {

	private Plane mDragPlane;
	private Camera mCamera;

	public GameObject container;
	public bool allowTileDrag = true;


	private float boundLeft;
	private float boundRigth;

	/// <summary>
	/// World distance the pointer must travel from the press point before the press counts as a
	/// scroll or a tile drag.
	/// </summary>
	private float dragThreshold = 0.3f;

	/// <summary>
	/// Ring buffer of the last six horizontal speeds; a release averages the non-trivial ones into
	/// the flick speed.
	/// </summary>
	private Vector3[] speedBuf = new Vector3[6];
	private int speedBufIndex;

	private CollectionScroller.state scrollState;
	private Vector3 startPoint;
	private Vector3 containerStartPoint;
	private Vector3 prevPoint;

	private Coroutine slideCo;
	private float limit = 0.5f;




	private Tile dragTile;

	public event OnScroll onScroll;
	public delegate void OnScroll(CollectionScroller scroller);

	private enum state
	{
		start,
		scrolling,
		dragging
	}



 	// Use this for initialization
	void Start()
	{
		mCamera = Camera.main;
		mDragPlane = new Plane(transform.forward, transform.position);
	}


	/// <summary>
	/// Reversed bounds collapse to their midpoint, e.g. left 1.3 and right 0 both become 0.65.
	/// </summary>
	public void setBounds(float left,float rigth)
	{
		boundLeft = left;
		boundRigth = rigth;
		if(boundLeft > boundRigth)
		{
			boundLeft = (left+rigth)/2;
			boundRigth = boundLeft;
		}
	}

	/// <summary>
	/// pos is the inverse of getBoundPos: 0 places the container at the right bound and 1 at the
	/// left. A running slide is stopped so it can't carry the container away again.
	/// </summary>
	public void setBoundPos(float pos)
	{
		Debug.Log("----------setBoundPos------------"+pos);
		Vector3 container_pos = container.transform.localPosition;
		if(boundRigth == boundLeft)
		{
			container_pos.x = boundRigth;
		}
		else
		{
			container_pos.x = Mathf.Lerp(boundRigth,boundLeft,pos);
		}
		container.transform.localPosition = container_pos;
		if(slideCo != null)
		{
			StopCoroutine(slideCo);
		}
		if(this.onScroll != null)
		{
			this.onScroll(this);
		}
	}

	/// <summary>
	/// get container distance from bounds. 0 for bounds start, 1 for bounds end.
	/// </summary>
	public float getBoundPos()
	{
		// Equal bounds hold the container at the right bound, as setBoundPos does: position 0.
		if(boundRigth == boundLeft)
		{
			return 0;
		}
		// Example: bounds -6.5 and 0 with the container at x -3.25 give (-3.25 - 0)/(-6.5 - 0) =
		// 0.5.
		return (container.transform.localPosition.x - boundRigth)/(boundLeft - boundRigth);
	}

	private Tile getClosestTile(Vector3 point) 
	{
		Tile[] items = container.GetComponentsInChildren<Tile>();
		Tile closest = null;
		float minDist = float.MaxValue;
		foreach(Tile item in items)
		{
			float dist = Vector3.Distance(item.transform.position,point);
			if(dist<minDist)
			{
				closest = item;
				minDist = dist;
			}
		}

		if(minDist < 2)
		{
			return closest;
		}
		return null;
	}

	private Vector3 getRayPoint()
	{
		Vector3 mousePosition = Input.mousePosition;
		Ray ray = mCamera.ScreenPointToRay(mousePosition);
		
		float dist;
		if(mDragPlane.Raycast(ray,out dist))
		{
			return ray.GetPoint(dist);
		}

		return Vector3.zero;

	}


	private void clearSpeedBuf()
	{
		for(int i = 0;i < speedBuf.Length;i++)
		{
			Vector3 v = speedBuf[i];
			v.x = 0;
			v.y = 0;
			v.z = 0;
			speedBuf[i] = v;
		}
		speedBufIndex = 0;
	}

	private void addSpeedBuf(Vector3 speed)
	{
		speedBuf[speedBufIndex] = speed;
		speedBufIndex ++;
		if(speedBufIndex >= speedBuf.Length)
		{
			speedBufIndex = 0;
		}
	}

	private Vector3 getSpeedFromBuf()
	{
		Vector3 avgSpeed = Vector3.zero;
		int count = 0;
		foreach(Vector3 speed in speedBuf)
		{
			if(speed.sqrMagnitude > 0.1f)
			{
				avgSpeed += speed;
				count ++;
			}
		}
		if(count > 0)
		{
			avgSpeed /= count;
		}
		return avgSpeed;
	}



	private Vector3 calculatespeed(Vector3 cur,Vector3 prev)
	{
		Vector3 dif = cur - prev;
		dif.y = 0;
		dif.z = 0;
		// Moves of squared length 0.002 or less (about 0.045 units) count as standing still, so
		// jitter adds zero speed.
		if(dif.sqrMagnitude > 0.002f)
		{
			return dif/Time.deltaTime;
		}
		return Vector3.zero;
	}



	void OnMouseDown()
	{
		StopAllCoroutines();
		clearSpeedBuf();
		this.startPoint = getRayPoint();
		this.prevPoint = this.startPoint;
		this.containerStartPoint = container.transform.localPosition;
		this.scrollState = state.start;

	}

	private void scroll(Vector3 point)
	{
		Vector3 dif = point - prevPoint;
		dif.y = 0;
		// Moves by the pointer's change since the last point, not since the press, so time spent
		// held at an overscroll limit leaves no lag.
		Vector3 pos = container.transform.localPosition + dif;

		if(pos.x < boundLeft - limit)
		{
			pos.x = boundLeft - limit;
		}
		else if(pos.x > boundRigth + limit)
		{
			pos.x = boundRigth + limit;
		}		
		
		container.transform.localPosition = pos;
		addSpeedBuf(calculatespeed(point,prevPoint));
		prevPoint = point; 
		if(this.onScroll != null)
		{
			this.onScroll(this);
		}
	}

	void OnMouseDrag()
	{
		switch(scrollState)
		{
			case state.start:
				Vector3 point = getRayPoint();
				Vector3 dif = point - startPoint;
				if(dif.magnitude > dragThreshold)
				{
					// Only a mostly upward pull can pick up a tile, and sideways or downward moves
					// scroll. The nearest tile must also lie within 2 units and tile dragging must
					// be allowed, else it scrolls too.
					if(dif.y > Mathf.Abs(dif.x) )
					{
						dragTile = getClosestTile(point);
						if(dragTile!=null && this.allowTileDrag)
						{
							this.scrollState = state.dragging;
							dragTile.drag.OnMouseDown();
						}
						else
						{
							this.scrollState = state.scrolling;
							scroll(point);
						}
					}
					else
					{
						scrollState = state.scrolling;
						scroll(point);
					}
				}
				else
				{
					// Below the threshold the container still follows the pointer, while the state
					// stays start.
					scroll(point);
				}
			break;

			case state.scrolling:
				scroll(getRayPoint());
			break;

			case state.dragging:
				Debug.Log("-----DRAGGING----------");
				dragTile.drag.OnMouseDrag();
			break;
		}

	}

	private System.Collections.IEnumerator slide(Vector3 speed)
	{
		Vector3 containerpos = container.transform.localPosition;
		// Each frame the speed loses 2·dt of itself, about 3% per frame at 60 fps, until its
		// squared length reaches 0.01 (speed 0.1). Hitting the overscroll limit zeroes it at once.
		while(Mathf.Abs(Vector3.SqrMagnitude(speed)) > 0.01f)
		{
			containerpos += speed * Time.deltaTime;
			speed -= 2 * speed * Time.deltaTime;
			if(containerpos.x < boundLeft - limit)
			{
				speed = Vector3.zero;
				containerpos.x = boundLeft - limit;
			}
			else if(containerpos.x > boundRigth + limit)
			{
				speed = Vector3.zero;
				containerpos.x = boundRigth + limit;
			}

			container.transform.localPosition = containerpos;
			if(this.onScroll != null)
			{
				this.onScroll(this);
			}
			yield return null;
		}
		yield return slideBack();
	}

	private System.Collections.IEnumerator slideBack()
	{
		Vector3 spos = container.transform.localPosition;
		Vector3 epos = new Vector3(spos.x,spos.y,spos.z);
		if(spos.x < boundLeft)
		{
			epos.x = boundLeft;
		}
		else if(spos.x > boundRigth)
		{
			epos.x = boundRigth;
		}
		const float time = 1f;
		float t = 0;
		while(t < time)
		{
			t += Time.deltaTime;
			// The cosine curve eases in and out: weight 0 at t 0, 0.5 at t 0.5 and 1 at t 1, so
			// the return takes one second.
			container.transform.localPosition = Vector3.Lerp(spos,epos,0.5f - 0.5f*Mathf.Cos(Mathf.PI*t));
			if(this.onScroll != null)
			{
				this.onScroll(this);
			}
			yield return null;
		}
		container.transform.localPosition = epos;
		yield return null;
	}

	void OnMouseUp()
	{
		switch(scrollState)
		{
			case state.start:
			//send data to the scene
			Vector3 point = getRayPoint();
			// A press that never left the start state is a tap. The nearest tile within 1 unit in
			// the x-y plane gets a press and release at once, which its listeners see as a drag of
			// zero length.
			Tile selected = getClosestTile(point);
			if(selected!=null) 
			{

				Vector3 pos = selected.transform.position;
				point.z = 0;
				pos.z = 0;
				if(Vector3.Distance(point,pos) < 1)
				{
					selected.drag.OnMouseDown();
					selected.drag.OnMouseUp();
				}
			}
			break;

			case state.scrolling:
			Vector3 releasePoint = getRayPoint();
			addSpeedBuf(calculatespeed(releasePoint,prevPoint));
			Vector3 speed = getSpeedFromBuf();
			speed.y = 0;
			slideCo = StartCoroutine(slide(speed));
			break;

			case state.dragging:
			dragTile.drag.OnMouseUp();
			this.dragTile = null;
			break;
		}

		
	}

}
