/*
 * Holds one hex's ID (HexId) and, for six compass directions, a neighbouring hex ID, a MatchUnit
 * and a win flag. The constructor sets all six win flags to false.
 */
using UnityEngine;

public class BattleInfo {
    public string swHexId;
    public string neHexId;
    public string seHexId;
    public string nwHexId;
    public string nHexId;
    public string sHexId;

    public string HexId;

    /// <summary>
    /// Each unit field goes with the hex ID field that has the same direction prefix.
    /// </summary>
    public MatchUnit swUnit;
    public MatchUnit neUnit;
    public MatchUnit seUnit;
    public MatchUnit nwUnit;
    public MatchUnit nUnit;
    public MatchUnit sUnit;

    // for showing the star on particular hex which will be gone after winning;
    public bool swWin;
    public bool neWin;
    public bool seWin;
    public bool nwWin;
    public bool nWin;
    public bool sWin;

    public BattleInfo() {
        swWin = false;
        neWin = false;
        seWin = false;
        nwWin = false;
        nWin = false;
        sWin = false;
    }
}
