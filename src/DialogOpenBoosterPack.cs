/*
 * Shows one egg per unit tile of a booster pack, in rows of three inside a container, and sizes
 * the container and the dialog to the number of rows. Tapping an egg, or the "open all" buttons,
 * marks it opened, removes its button, plays a crack animation and later reveals a tile for the
 * unit at the same index. After each opening, `checkCloseBtn` looks at the `opened` array. Once
 * every egg is open, it shows the close button and switches the context button to going to the
 * deck editor. The `opened` and `eggs` arrays are built in `setDetails`, and the opening methods
 * index into them.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogOpenBoosterPack : DialogBase
{
    public GameObject egg;

    public Button closeBtn;

    public Button contextBtn;

    public TextMeshProUGUI contextBtnText;

    public RectTransform containerRt;

    public ScrollRect scroll;

    public GameObject uiTilePrefab;

    private DialogOpenBoosterPackDetails boosterDetails;
    /// <summary>
    /// One flag per unit, at the same index as `eggs` and `boosterDetails.units`.
    /// </summary>
    private bool[] opened;

    private GameObject[] eggs;

    private RectTransform dialogRt;
    /// <summary>
    /// The number of columns in the egg grid; the x offsets, the row index and the centring of the
    /// last row all derive from it.
    /// </summary>
    private int eggsperRow = 3;

    void Awake()
    {
        dialogRt = GetComponent<RectTransform>();
    }

    // Use this for initialization
    void Start()
    {
        initBtn();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public override void setDetails(DialogBaseDetails details)
    {
        base.setDetails(details);
        boosterDetails = details as DialogOpenBoosterPackDetails;

        // Row height, used both for egg y-positions and for the container height.
        float height = 190f;
        UnitTile[] tiles = boosterDetails.units;
        Debug.Log("Unit count:" + tiles.Length);
        this.opened = new bool[tiles.Length];
        this.eggs = new GameObject[tiles.Length];
        // The egg placed in the scene serves as index 0, and only indices 1 and up are copies.
        // Index 0 keeps its own position, except for packs of one or two units.
        eggs[0] = egg;
        egg.GetComponent<Button>()
            .onClick.AddListener(() => openEgg(0));
        float eggSpaceX = 150;
        // The last index that fills a complete row. Any index above it lies in a partial last row.
        // Example: with 7 units, 7/3 is 2 in integer division, so the result is 3*2-1 = 5, and
        // only index 6 is in the last row.
        int spaceRows = Mathf.Max(0,
            eggsperRow * Mathf.FloorToInt(tiles.Length / eggsperRow) - 1);
        int eggsInLastRows = tiles.Length % eggsperRow;
        for (int i = 1; i < tiles.Length; i++)
        {
            Debug.Log("----------------Create egg:" + i);
            GameObject eggCopy = Instantiate(egg);
            // A local copy of `i` is captured so that each listener opens its own egg rather than
            // the loop's final value.
            int index = i;
            eggCopy.GetComponent<Button>()
                .onClick.AddListener(() => openEgg(index));
            RectTransform eggCopyRt = eggCopy.GetComponent<RectTransform>();
            // Column `i % 3` gives x of -150, 0 or 150, and row `i / 3` steps y down by 190 from
            // -100. Example: index 4 goes to (0, -290).
            Vector2 anchor =
                new Vector2(
                    -150f + eggSpaceX * (i % eggsperRow),
                    -100f - height * Mathf.Floor(i / eggsperRow));
            eggCopyRt.anchoredPosition = anchor;
            eggCopyRt.SetParent(containerRt, false);

            eggs[i] = eggCopy;
            //Center last lines
            if (i > spaceRows)
            {
                // Spreads the last row's eggs evenly around x = 0. Example: with 8 units, 2 eggs
                // are left over, so `half` is 150. Index 6 then gets x = -75 and index 7 gets x =
                // 75; with 7 units, the single index 6 gets x = 0.
                int distance = (i - spaceRows - 1);
                float half = eggSpaceX * (eggsInLastRows - 1);
                anchor.x = -half / 2f + distance * eggSpaceX;
                eggCopyRt.anchoredPosition = anchor;
            }
        }

        // One or two eggs get fixed positions. This overrides the centring above, which for two
        // units would put index 1 at -75.
        if (tiles.Length <= 2)
        {
            if (tiles.Length == 1)
            {
                eggs[0].GetComponent<RectTransform>()
                    .anchoredPosition = new Vector2(0f, -100f);
            }

            if (tiles.Length == 2)
            {
                eggs[0].GetComponent<RectTransform>()
                    .anchoredPosition = new Vector2(-90f, -100f);
                eggs[1].GetComponent<RectTransform>()
                    .anchoredPosition = new Vector2(90f, -100f);
            }
        }


        Vector2 dialogSize = dialogRt.sizeDelta;
        Vector2 containerSize = containerRt.sizeDelta;
        // One row height plus one more per extra row, with `(n-1)/3` in integer division. Example:
        // 7 units give 190 + 190*2 = 570, so the dialog would be 620. That is capped at 590 and
        // vertical scrolling is turned on, while 4 units give 380 and 430 with no scrolling.
        containerSize.y =
            height + height * Mathf.Floor((tiles.Length - 1) / eggsperRow);
        dialogSize.y = 50f + containerSize.y;
        if (dialogSize.y > 591f)
        {
            dialogSize.y = 590f;
            scroll.vertical = true;
        }
        else
        {
            scroll.vertical = false;
        }

        dialogRt.sizeDelta = dialogSize;
        containerRt.sizeDelta = containerSize;
    }

    void openEgg(int index)
    {
        opened[index] = true;
        // Removing the button stops the same egg from being opened twice.
        Destroy(eggs[index].GetComponent<Button>());
        StartCoroutine(doOpenEgg(index));
        checkCloseBtn();
    }

    /// <summary>
    /// The tile starts at zero scale behind the eggs, as the first sibling, at the egg's position.
    /// It grows to full size over 0.2 s once 3.8 s have passed for the crack animation. After 2 s
    /// more, the object carrying the Spine graphic is destroyed.
    /// </summary>
    IEnumerator doOpenEgg(int index)
    {
        var spine = eggs[index].GetComponentInChildren<SkeletonGraphic>();

        spine.AnimationState.SetAnimation(0, "crack", false);

        var go = Instantiate(uiTilePrefab);
        var goRt = go.GetComponent<RectTransform>();
        goRt.SetParent(containerRt, false);
        goRt.localPosition = eggs[index].transform.localPosition;
        goRt.localScale = Vector3.zero;
        goRt.SetAsFirstSibling();
        SimpleUiTile tile = go.GetComponent<SimpleUiTile>();
        tile.useRarityColors = true;
        tile.useFullTile = true;
        tile.setUnit(boosterDetails.units[index]);
        tile.showNumbers = true;

        yield return new WaitForSeconds(3.8f);
        yield return goRt.transform.scale(Vector3.one, 0.2f, ValmeniaTweenCurve.linear);
        yield return new WaitForSeconds(2.0f);
        Destroy(spine.gameObject);
    }

    /// <summary>
    /// Both buttons start by opening every egg, and the close button stays hidden until all eggs
    /// are open.
    /// </summary>
    void initBtn()
    {
        //set close Button to open all boosterpacks
        closeBtn.onClick.RemoveAllListeners();
        closeBtn.onClick.AddListener(openAllEqqs);
        //set close Button to not show at the beginning
        closeBtn.gameObject.SetActive(false);
        //set context button to open all boosterpacks
        contextBtn.onClick.RemoveAllListeners();
        contextBtn.onClick.AddListener(openAllEqqs);
        contextBtnText.text = Localization.getLocalization("btn_open_all");
    }

    /// <summary>
    /// Eggs already opened are skipped, and the sound plays once however many eggs this call opens.
    /// </summary>
    void openAllEqqs()
    {
        for (int i = 0; i < opened.Length; i++)
        {
            if (!opened[i])
            {
                opened[i] = true;
                Destroy(eggs[i].GetComponent<Button>());
                StartCoroutine(doOpenEgg(i));
            }
        }

        AudioManager.Instance.PlaySound(SfxSingle.open_egg, 1f, 0f);
        checkCloseBtn();
    }

    /// <summary>
    /// When every flag is set, the close button is shown and closes the dialog. The context button
    /// switches from opening all eggs to the deck editor; otherwise nothing changes.
    /// </summary>
    void checkCloseBtn()
    {
        bool allOpened = true;
        foreach (var isOpened in opened)
        {
            if (!isOpened)
            {
                allOpened = false;
            }
        }

        if (allOpened)
        {
            closeBtn.gameObject.SetActive(true);
            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(close);
            contextBtn.onClick.RemoveAllListeners();
            contextBtn.onClick.AddListener(goToDeckEditor);
            contextBtnText.text = Localization.getLocalization("btn_deck_builder");
        }
    }

    void goToDeckEditor()
    {
        AudioManager.Instance.PlaySound(SfxSingle.button_click, 1.0f, 0f);
        close();
        Engine.Instance.sceneHelper.LoadScene("DeckEditor");
    }
}
