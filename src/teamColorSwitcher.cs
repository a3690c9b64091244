/*
 * Colours a tile's hex, wedge and type sprites by owner. InitColor clears them all to transparent
 * black. updateColor stores the owner, enables disabled renderers and starts a 21-frame blend on
 * each sprite not yet at its colour, treating any owner but player as the opponent. resetColor
 * replays the stored owner. Awake takes the wedge from the first child, replacing any value set in
 * the inspector.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class teamColorSwitcher : MonoBehaviour
{

    public SpriteRenderer hex, wedge;
    public SpriteRenderer[] types;
    /// <summary>
    /// The hex colours have alpha 0 while the wedge and type colours have alpha 70/255, so a hex
    /// blend ends fully transparent.
    /// </summary>
    Color player = new Color(0, 0, 1, 0);
    Color opponent = new Color(.74f, 0, 0, 0);
    Color playerType = new Color(0, 0, 1, 70f / 255f);
    Color opponentType = new Color(.74f, 0, 0, 70f / 255f);
    TileOwner tileOwner;

    void Awake()
    {
        wedge = transform.GetChild(0).GetComponent<SpriteRenderer>();
        if (Engine.Instance.checkIfSplashscreenStarted())
        {
        }
    }

    public void InitColor()
    {
        if (hex)
        {
            hex.color = new Color(0, 0, 0, 0);
        }

        if (wedge)
        {
            wedge.color = new Color(0, 0, 0, 0);
        }

        foreach (var type in types)
        {
            if (type)
            {
                type.color = new Color(0, 0, 0, 0);
            }
        }
    }

    public void resetColor()
    {
        updateColor(tileOwner);
    }

    public void updateColor(TileOwner newOwner)
    {
        tileOwner = newOwner;
        // Every owner other than TileOwner.player takes the opponent branch.
        if (tileOwner == TileOwner.player)
        {
            // A finished hex blend lands exactly on player, so repeated calls skip the hex and
            // wedge; the wedge is blended only when the hex differs.
            if ((!hex.color.Equals(player)))
            {
                if (!hex.enabled)
                {
                    hex.enabled = true;
                }
                if (!wedge.enabled)
                {
                    wedge.enabled = true;
                }

                StartCoroutine(ColorChanger(wedge, opponentType, playerType));
                StartCoroutine(ColorChanger(hex, opponent, player));
            }

            foreach (var type in types)
            {

                // ColorChanger itself returns at once when a sprite already holds its target
                // colour.
                if ((!type.color.Equals(player)))
                {
                    if (!type.enabled)
                    {
                        type.enabled = true;
                    }
                    StartCoroutine(ColorChanger(type, opponentType, playerType));

                }

            }
        }
        else
        {
            if ((!hex.color.Equals(opponent)))
            {
                if (!hex.enabled)
                {
                    hex.enabled = true;
                }
                if (!wedge.enabled)
                {
                    wedge.enabled = true;
                }

                StartCoroutine(ColorChanger(wedge, playerType, opponentType));
                StartCoroutine(ColorChanger(hex, player, opponent));
            }

            foreach (var type in types)
            {

                if ((!type.color.Equals(opponent)))
                {
                    if (!type.enabled)
                    {
                        type.enabled = true;
                    }
                    StartCoroutine(ColorChanger(type, playerType, opponentType));

                }

            }
        }
    }

    IEnumerator ColorChanger(SpriteRenderer re, Color from, Color to)
    {
        int changeColorOnFameAmount = 20;
        // A sprite that is pure green jumps straight to the target without blending.
        if (re.color == Color.green)
        {
            re.color = to;
        }
        else if (re.color != to)
        {
            // i runs from 0 to 20 inclusive, 21 frames: the first sets exactly from, even over a
            // different current colour, i = 10 gives the midpoint and the last sets exactly to.
            for (int i = 0; i <= changeColorOnFameAmount; ++i)
            {
                re.color = Color.Lerp(from, to, (float)i / (float)changeColorOnFameAmount);
                yield return new WaitForEndOfFrame();
            }
        }
        yield return null;
    }
}
