/*
 * Snaps a horizontal page scroller to one of several evenly spaced views, moving one page per left
 * or right swipe and passing the new page to TaskSceneController. Each frame, unless a drag is in
 * progress, the content eases toward the current page's position.
 */
using UnityEngine;
using UnityEngine.UI;
public class ViewSnapHandler : MonoBehaviour
{
    private ScrollRect scrollRect;
    public RectTransform content;
    public RectTransform centerPoint;
    public RectTransform scroller;
    public RectTransform[] views;
    private float[] distances;
    private bool dragging = false;
    public bool moving = false;
    private int viewDistance;
    private int closestViewIndex = 0;
    TaskSceneController taskSceneController;
    private void Start()
    {
        taskSceneController = FindObjectOfType<TaskSceneController>();
        scrollRect = GetComponent<ScrollRect>();
        distances = new float[views.Length];
        // Page spacing comes from the first two views, so at least two are needed; for example,
        // views at x 0 and 1080 give 1080.
        viewDistance = (int)Mathf.Abs(views[1].anchoredPosition.x - views[0].anchoredPosition.x);
        print(viewDistance);
    }
    void Update()
    {
        if (SwipeHelper.Instance.IsSwiping(SwipeDirection.Right))
        {

            // On the last page a right swipe does nothing.
            if (closestViewIndex != views.Length - 1)
            {
                moving = true;
                closestViewIndex += 1;

                moveToView(closestViewIndex);
                taskSceneController.scrollButtons(closestViewIndex);
            }
        }
        else if (SwipeHelper.Instance.IsSwiping(SwipeDirection.Left))
        {

            if (closestViewIndex != 0)
            {
                moving = true;
                closestViewIndex -= 1;
                moveToView(closestViewIndex);
                taskSceneController.scrollButtons(closestViewIndex);
            }

        }
        if (!dragging)
        {
            // Page i sits at x = -i * viewDistance; with a spacing of 1080, page 2 targets -2160.
            LerpToView(closestViewIndex * -viewDistance);
        }
    }
    public void LerpToView(float pos)
    {
        // Lerping by deltaTime * 10 covers about a sixth of the remaining gap per frame at 60 fps,
        // so the motion slows near the target.
        float newX = Mathf.Lerp(content.anchoredPosition.x, pos, Time.deltaTime * 10);
        content.anchoredPosition = new Vector2(newX, content.anchoredPosition.y);
        if (moving)
        {
            if (Mathf.Approximately(pos, content.anchoredPosition.x))
            {
                moving = false;
            }
        }


    }
    public void moveToView(int index)
    {
        moving = true;
        closestViewIndex = index;
    }


    public void StartDrag()
    {
        print("Dragging: " + dragging);
        moving = false;
        dragging = true;
    }

    public void EndDrag()
    {
        print("Dragging: " + dragging);
        dragging = false;
    }
}
