/*
 * A toast card that starts collapsed to zero scale, is filled in and grown to full size by show(),
 * and is later shrunk and destroyed by hideAndDestroy(). Set text, and iconType if needed, before
 * calling show(), because show copies text into the label at that moment.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IngameToastBasic : MonoBehaviour
{
    public Image icon;

    public Image tick;

    public TextMeshProUGUI contentText;

    public Sprite spriteQuest;

    public Sprite spriteTask;


    /// <summary>
    /// Seconds for the grow tween. Awake sets it to 0.3, so a value written before Awake runs is
    /// overwritten.
    /// </summary>
    public float showTime { get; set; }

    public float duration { get; set; }

    public float hideTime { get; set; }

    public string text { get; set; }

    /// <summary>
    /// Write-only. Assigning it applies the sprite at once through setIcon.
    /// </summary>
    public toastIconType iconType
    {
        set { setIcon(value); }
    }

    private void Awake()
    {
        // Zero scale keeps the toast invisible until show() tweens it up to 1.
        transform.localScale = new Vector3(0f, 0f, 0f);
        showTime = 0.3f;
        hideTime = 0.3f;
    }

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void setIcon(toastIconType iconType)
    {
        switch (iconType)
        {
            case toastIconType.quest:
                icon.sprite = spriteQuest;

                break;
            case toastIconType.task:
                icon.sprite = spriteTask;

                break;
            // Any other type hides the icon image. The quest and task branches only swap the
            // sprite and do not set enabled.
            default:
                icon.enabled = false;
                break;
        }
    }

    private IEnumerator showCo()
    {
        yield return ValmeniaTween.scale(transform, new Vector3(1f, 1f, 1f), showTime, ValmeniaTweenCurve.cosine);
    }

    public void show()
    {
        contentText.text = text;
        StartCoroutine(showCo());
    }

    private IEnumerator hideAndDestroyCo()
    {
        yield return ValmeniaTween.scale(transform, new Vector3(0f, 0f, 0f), hideTime, ValmeniaTweenCurve.cosine);

        // The object is destroyed only after the shrink finishes, because the coroutine first
        // yields on the tween.
        Destroy(gameObject);
    }

    public void hideAndDestroy()
    {
        StartCoroutine(hideAndDestroyCo());
    }
}
