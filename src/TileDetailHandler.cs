/*
 * Fills a unit detail panel from a UnitTile. It shows icons and localized labels for movement
 * kind, rarity and type, the six directional powers, a level title and flavor text, plus a hex
 * that fills with experience toward the next level. Start records the hex fill's full size and
 * fetches the deck editor, and setUnit needs both. A looping coroutine pulses the glow when the
 * unit can be trained and the connection is not offline; otherwise the glow is hidden.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TileDetailHandler : MonoBehaviour
{
    public Image unitImg;
    public TextMeshProUGUI titleHeader;
    public TMPro.TextMeshProUGUI subHeader;

    public Image icon_special;
    public TextMeshProUGUI text_special;

    public Image icon_rarity;
    public TextMeshProUGUI text_rarity;

    public Image icon_type;
    public TextMeshProUGUI text_type;

    public RectTransform hex_fill;
    public Image hexGlow;

    public TextMeshProUGUI sw, nw, n, ne, se, s;

    public Button backButton;

    public Sprite[] special_icons;
    public Sprite[] rarity_icons;
    public Sprite[] type_icons;

    public TextMeshProUGUI legend;

    private DeckEditorController deckEditor;
    private Vector2 hex_fill_delta;

    private Coroutine fadeCo = null;
    
    // Start is called before the first frame update

    void Start()
    {
        // Captured before any setUnit call changes the fill, so every later fill height is a
        // fraction of this full size rather than of the previous unit's height.
        hex_fill_delta = hex_fill.sizeDelta;

        if (Engine.Instance.checkIfSplashscreenStarted()) {
            deckEditor = Engine.Instance.deckEditorController;
            Color c = hexGlow.color;
            c.a = 0;
            hexGlow.color = c;
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Hides by moving the panel 2000 units along x instead of deactivating it, so the object and
    /// its coroutines keep running.
    /// </summary>
    public void setShow(bool show)
    {
        if (show) {
            transform.localPosition = Vector3.zero;
        }
        else {
            transform.localPosition = new Vector3(2000, 0, 0);
        }
    }

    public void setUnit(UnitTile unit)
    {
      
        // An empty special means a land unit; a value other than the three handled here leaves the
        // previous icon and text in place.
        if(string.IsNullOrEmpty(unit.special))
        {
            icon_special.sprite = special_icons[0];
            text_special.text = Localization.getLocalization("unit_land");
        }   
        else if("swimming".Equals(unit.special))
        { 
            icon_special.sprite = special_icons[1];
            text_special.text = Localization.getLocalization("unit_" + unit.special);
        }   
        else if("flying".Equals(unit.special))
        {
            icon_special.sprite = special_icons[2];
            text_special.text = Localization.getLocalization("unit_" + unit.special);
        }

        // Rarity is 1-based here: rarity 1 maps to rarity_icons[0].
        icon_rarity.sprite = rarity_icons[unit.rarity - 1];
        text_rarity.text = Localization.getLocalization("rarity_" + unit.rarity);

        if("infantry".Equals(unit.type)) {
            icon_type.sprite = type_icons[0];
            text_type.text = Localization.getLocalization("unit_" + unit.type);
        } else if("cavalry".Equals(unit.type)) {
            icon_type.sprite = type_icons[1];
            text_type.text = Localization.getLocalization("unit_" + unit.type);
        }
        else if("ranged".Equals(unit.type)) {
            icon_type.sprite = type_icons[2];
            text_type.text = Localization.getLocalization("unit_" + unit.type);
        }

        icon_special.SetNativeSize();
        icon_rarity.SetNativeSize();
        icon_type.SetNativeSize();

        UnitPowers up = unit.power;
        sw.text = up.sw.ToString();
        nw.text = up.nw.ToString();
        n.text = up.n.ToString();
        ne.text = up.ne.ToString();
        se.text = up.se.ToString();
        s.text = up.s.ToString();

        titleHeader.text = "Lv " + unit.level + " " + Localization.getLocalization("unit_name_" + unit.name);

        uint levelReq = deckEditor.getExpToNextLevel(unit);
        // Example: exp 30 against a requirement of 120 gives 0.25, so the fill gets a quarter of
        // its full height; the clamp keeps it at full when exp exceeds the requirement.
        float percExp = Mathf.Clamp01((float)unit.exp / levelReq);
        float udpY = percExp * hex_fill_delta.y;
        hex_fill.sizeDelta = new Vector2(hex_fill_delta.x, udpY);

        Debug.Log("exp:" + unit.exp + " expReq:" + levelReq + " %:" + percExp);

        legend.text = Localization.getLocalization("unit_flavor_" + unit.name);

        checkcanTrain(unit);
    }

    private void checkcanTrain(UnitTile unit)
    {
        // Stops a pulse left running from a previously shown unit so that two coroutines never
        // drive the glow at once.
        if (fadeCo != null) {
            StopCoroutine(fadeCo);
        }

        if (deckEditor.canBeTrained(unit.tileId) && !Engine.Instance.connection.offlineMode) {
            fadeCo = StartCoroutine(pulseGlow());
        }
        else {
            Color c = hexGlow.color;
            c.a = 0;
            hexGlow.color = c;
        }
    }

    /// <summary>
    /// Runs one fade with the first settings, then repeats the second fade forever; it ends only
    /// when checkcanTrain stops it or the object stops running coroutines.
    /// </summary>
    private IEnumerator pulseGlow()
    {
        yield return ValmeniaTween.fade(hexGlow, 0.25f, 0.5f, ValmeniaTweenCurve.cosine);
        while (true) {
            yield return ValmeniaTween.fade(hexGlow, 1f, 4f, ValmeniaTweenCurve.sine);
        }
    }

}
