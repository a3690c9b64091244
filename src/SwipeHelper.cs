using UnityEngine;

using UnityEngine.EventSystems;

/// <summary>
/// Reports a swipe for one frame on mouse or touch release, read through the static Instance.
/// </summary>
public class SwipeHelper : MonoBehaviour {

	private static SwipeHelper instance;

	private Vector2 touchPosition;
	/// <summary>
	/// Thresholds are fractions of screen size: 0.25 of the width or 0.2 of the height.
	/// </summary>
	private float swipeResistanceX = 0.25f;
	private float swipeResistanceY = 0.2f;

	public static SwipeHelper Instance {
		get {
			return instance;
		}
	}

	public SwipeDirection direction { get; set; }

	// Use this for initialization
	void Start () {
		instance = this;
	}

	// Update is called once per frame
	void Update ()
	{
		// Reset every frame, so IsSwiping is true only in the frame of release.
		direction = SwipeDirection.None;
		if (Input.GetMouseButtonDown (0)) {//This code is for the user clicking on the scene
			touchPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		}else
		if (Input.GetMouseButtonUp (0)) {//This code is for the user releasing on the scene
			// Start minus end, so a move up gives a negative y and counts as Up.
			Vector2 swipeDelta =  touchPosition - new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			swipeDelta.x /= Screen.width;
			swipeDelta.y /= Screen.height;
			Debug.Log(swipeDelta);
			// Vertical wins when past its threshold; horizontal needs its threshold and must be
			// larger than the vertical part.
			if (Mathf.Abs(swipeDelta.y) > swipeResistanceY)
			{
				//Vertical swipe
				direction = swipeDelta.y < 0 ? SwipeDirection.Up : SwipeDirection.Down;
				MonoBehaviour.print(direction);
			}
			else if (Mathf.Abs(swipeDelta.x) > swipeResistanceX && Mathf.Abs(swipeDelta.x) > Mathf.Abs(swipeDelta.y))
			{
				//Side swipe
				direction = swipeDelta.x < 0 ? SwipeDirection.Right : SwipeDirection.Left;
				MonoBehaviour.print(direction);
			}
		}
	}

	public bool IsSwiping(SwipeDirection dir){
		return dir == direction;
	}
}
