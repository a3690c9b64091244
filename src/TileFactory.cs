using System;

/// <summary>
/// Makes the computer's units for local matches. A unit of level 1 has its rarity's power budget
/// spread over the six sides; every level above 1 adds one point, as a training level up does.
/// </summary>
public static class TileFactory
{
    public const uint COMMON_TOTAL = 12;
    public const uint UNCOMMON_TOTAL = 15;
    public const uint RARE_TOTAL = 18;
    public const uint EPIC_TOTAL = 21;

    /// <summary>
    /// No side is raised past this; a level 21 epic (41 points) still fits on six sides.
    /// </summary>
    private const uint MAX_SIDE_POWER = 9;

    private static readonly string[] TYPES = { "infantry", "ranged", "cavalry" };
    private static readonly string[] TYPE_NAMES = { "inf", "ran", "cav" };
    private static readonly string[] RARITY_NAMES = { "com", "unc", "rare", "epic" };

    private static uint getBudget(int rarity)
    {
        switch (rarity)
        {
            case 2: return UNCOMMON_TOTAL;
            case 3: return RARE_TOTAL;
            case 4: return EPIC_TOTAL;
            default: return COMMON_TOTAL;
        }
    }

    /// <summary>
    /// A walking unit (no special) with the given game tile id. A null name gives a name from the
    /// rarity and type, e.g. "unc_walk_cav1"; type is an index into infantry, ranged, cavalry and -1
    /// picks one at random.
    /// </summary>
    public static MatchUnit createTile(string tileId, int rarity, string name, int type, int level)
    {
        rarity = Math.Min(Math.Max(rarity, 1), RARITY_NAMES.Length);
        level = Math.Max(level, 1);
        if (type < 0 || type >= TYPES.Length)
        {
            type = UnityEngine.Random.Range(0, TYPES.Length);
        }

        UnitPowers power = new UnitPowers();
        uint[] sides = { 1, 1, 1, 1, 1, 1 };
        uint total = Math.Min(getBudget(rarity) + (uint)(level - 1), MAX_SIDE_POWER * (uint)sides.Length);
        for (uint left = total - (uint)sides.Length; left > 0; left--)
        {
            int side = UnityEngine.Random.Range(0, sides.Length);
            while (sides[side] >= MAX_SIDE_POWER)
            {
                side = (side + 1) % sides.Length;
            }
            sides[side]++;
        }
        power.n = sides[0];
        power.ne = sides[1];
        power.se = sides[2];
        power.s = sides[3];
        power.sw = sides[4];
        power.nw = sides[5];

        MatchUnit unit = new MatchUnit();
        unit.tileId = tileId;
        unit.name = name ?? RARITY_NAMES[rarity - 1] + "_walk_" + TYPE_NAMES[type] + "1";
        unit.type = TYPES[type];
        unit.rarity = (uint)rarity;
        unit.level = (uint)level;
        unit.power = power;
        unit.totalPower = unit.sumPower();
        unit.strength = unit.totalPower;
        return unit;
    }
}
