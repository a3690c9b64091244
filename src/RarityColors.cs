/*
 * Colors by 0-based index: grey, green, red; index 3 and above is out of range.
 */
using UnityEngine;

public static class RarityColors
{
    public static readonly Color[] rarity = {
        Color.grey, // common
        Color.green, // uncommon
        Color.red // rare
    };
}
