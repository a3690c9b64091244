using System;

/// <summary>
/// A unit card. type is infantry, ranged or cavalry, special null, swimming or flying; rarity runs
/// from 1 (common) to 4 (epic) and level from 1 to 21. trainDirections collects the training points
/// per side until a level up spends them.
/// </summary>
[Serializable]
public class UnitTile
{
    public string tileId { get; set; }
    public string name { get; set; }
    public string type { get; set; }
    public string special { get; set; }
    public string origin { get; set; }
    public string age { get; set; }
    public uint rarity { get; set; }
    public uint level { get; set; }
    public uint exp { get; set; }
    public uint strength { get; set; }
    public uint maxStrength { get; set; }
    public uint totalPower { get; set; }
    public uint maxTotalPower { get; set; }
    public int sacValue { get; set; }
    public uint timeStamp { get; set; }
    public UnitPowers power { get; set; }
    public UnitPowers trainDirections { get; set; }

    /// <summary>
    /// The six side powers added up; 0 without powers.
    /// </summary>
    public uint sumPower()
    {
        return power == null ? 0 : power.n + power.ne + power.se + power.s + power.sw + power.nw;
    }
}

/// <summary>
/// A unit in a match. owner is the player number (1 or 2), status hand, deck or board, and location
/// the hex it stands on once played.
/// </summary>
[Serializable]
public class MatchUnit : UnitTile
{
    public uint owner { get; set; }
    public string status { get; set; }
    public BoardHex location { get; set; }
}

/// <summary>
/// One value per hex side.
/// </summary>
[Serializable]
public class UnitPowers
{
    public uint n { get; set; }
    public uint ne { get; set; }
    public uint se { get; set; }
    public uint s { get; set; }
    public uint sw { get; set; }
    public uint nw { get; set; }
}
