/*
 * Lets the player tap or press-and-drag a unit. A press records the time and pointer position,
 * builds a plane through the board and starts Update watching. Once the press has lasted over 0.3
 * seconds with the follow latch set, followInput runs every frame. It either aims the unit's
 * grandparent at the point where the pointer ray meets the plane, or spins it by horizontal drag.
 * A release within 0.3 seconds fires the animator's brag trigger. In tutorial matches, each
 * release on a tile whose ownerId is 1 is counted and reported.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitTouchBehaviour : MonoBehaviour {
    public enum Mode { plane, rotate};

    /// <summary>
    /// Latch set in Update and cleared only in OnMouseUp, so following continues however far the
    /// pointer moves after it is set.
    /// </summary>
    bool mMouseFollowOn;
    public bool follow;
    public Mode mode;
    int mAnalyticTouchCount;
    /// <summary>
    /// Seconds separating a tap, which triggers the brag animation, from a hold, which starts
    /// following.
    /// </summary>
    const float mTime = .3f;
	float mTimer;
    /// <summary>
    /// The previous position is refreshed after every followInput call, so rotate mode turns by the
    /// per-frame drag and not by the total drag.
    /// </summary>
    Vector3 mStartMousePosition, mPrevMousePosition;
    #region animation
    Animator mAnim;
    int mTriggerBrag;
    #endregion
    CameraController mCameraZoomer;
    /// <summary>
    /// Rebuilt on every press from the board's current up vector and position.
    /// </summary>
    Plane mPlane;

    #region billboard
    Material mOutline, mOldMaterial;
    Texture mTexture;
    int mTexturePropertyID;
    #endregion

    Tile tile;
    /// <summary>
    /// Degrees of yaw for a drag across the full screen width.
    /// </summary>
    float rotateSensitivity = 500;

    void Start()
    {
        mTriggerBrag = Animator.StringToHash("triggerBrag");
        mCameraZoomer = Camera.main.GetComponent<CameraController>();

        follow = false;
        if (mAnim == null)
        {
            mAnim = GetComponentInParent<Animator>();
        }
        tile = this.GetComponentInParent<Tile>();
    }

    void Update()
    {

        if (follow)
        {
            // Right after a press the pointer is still near mStartMousePosition, so this usually
            // latches on the first frame; a pointer moved more than 5 pixels before that frame
            // never latches for this press.
            if (Vector3.Distance(Input.mousePosition, mStartMousePosition) < 5 ||
                (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Stationary))
            {
                mMouseFollowOn = true;
            }

            bool gameIsPaused = false;

            if (mMouseFollowOn && !gameIsPaused)
            {
                // Following waits until the press has outlasted mTime, so quick taps never turn
                // the unit.
                if (Time.time - mTimer > mTime)
                {
                    followInput();
                    mPrevMousePosition = Input.mousePosition;
                }
            }
        }
    }

    void OnMouseDown()
    {
        // Expects the board three levels up; followInput turns the transform two levels up.
        Transform board = transform.parent.parent.parent;
        mPlane = new Plane(board.up, board.position);
        mTimer = Time.time;
        mStartMousePosition = Input.mousePosition;
        mPrevMousePosition = mStartMousePosition;
        follow = true;
    }

    void OnMouseUp()
    {
        // Measured from the press time set in OnMouseDown.
        if (Time.time - mTimer < mTime)
        {
            mAnim.SetTrigger(mTriggerBrag);
        }

        if (mMouseFollowOn)
        {
            mMouseFollowOn = false;
        }
        // The count grows by one per qualifying release and is sent as the event's value, so the
        // third such touch reports 3.
        if (Engine.Instance.matchController.matchType == MatchController.MatchType.Tutorial && tile.ownerId == 1)
        {
            mAnalyticTouchCount++;
            Engine.Instance.platformInterface.TutorialNormalEvent("tutorial", "touch", "1enemyUnit", mAnalyticTouchCount);

        }
        follow = false;
    }

    void followInput()
    {
        if (mode == Mode.plane)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            float distance;

            // Without a plane hit, or while the pointer still sits exactly on its press position,
            // the heading is left unchanged.
            if (mPlane.Raycast(ray, out distance) && Input.mousePosition != mStartMousePosition)
            {
                Debug.DrawLine(Camera.main.transform.position, ray.GetPoint(distance), Color.red, 1);
                transform.parent.parent.LookAt(ray.GetPoint(distance));
                // LookAt can tilt toward a hit point below or above; zeroing x and z keeps only
                // the yaw.
                transform.parent.parent.localEulerAngles = new Vector3(0, transform.parent.parent.localEulerAngles.y, 0);
            }
        }
        else if(mode == Mode.rotate)
        {
            Vector3 newAngle = transform.parent.parent.localEulerAngles;
            Vector3 currentTouchPosition = Input.mousePosition;

            //get the change in position as a percentage of the screen resolution
            float percentDiff = (currentTouchPosition.x - mPrevMousePosition.x) / Screen.width;

            // A drag of a tenth of the screen width to the right gives 0.1 × 500 = 50 degrees off
            // y.
            newAngle.y -= percentDiff * rotateSensitivity;
            transform.parent.parent.localEulerAngles = newAngle;
        }
    }
}
