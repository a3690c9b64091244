using UnityEngine;

/// <summary>
/// Sits on a board slot and shows what playing the focused unit there would do: a win mark toward
/// each neighbour it would beat, the glow when it beats any, and the slot's terrain bonus.
/// </summary>
public class BattleIndicator : MonoBehaviour
{
    public HilightHandler hilightGlow;

    public GameObject swWin, nwWin, nWin, neWin, seWin, sWin;
    public GameObject bonusPositive, bonusNegative;

    /// <summary>
    /// Parent of the marks; Reposition turns it to face the camera.
    /// </summary>
    public Transform indicators;

    public void Reposition()
    {
        if (indicators != null && Camera.main != null)
        {
            indicators.rotation = Camera.main.transform.rotation;
        }
    }

    /// <summary>
    /// Null clears every mark and hides the glow.
    /// </summary>
    public void SetWinIndicators(BattleInfo info)
    {
        bool any = false;
        any |= setMark(swWin, info != null && info.swWin);
        any |= setMark(nwWin, info != null && info.nwWin);
        any |= setMark(nWin, info != null && info.nWin);
        any |= setMark(neWin, info != null && info.neWin);
        any |= setMark(seWin, info != null && info.seWin);
        any |= setMark(sWin, info != null && info.sWin);

        if (hilightGlow != null)
        {
            if (any)
            {
                hilightGlow.Show();
            }
            else
            {
                hilightGlow.Hide();
            }
        }
    }

    /// <summary>
    /// Positive shows the bonus mark, negative the penalty mark, 0 neither.
    /// </summary>
    public void SetTerrainBonus(int bonus)
    {
        setMark(bonusPositive, bonus > 0);
        setMark(bonusNegative, bonus < 0);
    }

    private static bool setMark(GameObject mark, bool on)
    {
        if (mark != null)
        {
            mark.SetActive(on);
        }
        return on;
    }
}
