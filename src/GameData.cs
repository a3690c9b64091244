using System;
using System.Collections.Generic;

/// <summary>
/// One match as the server sends it. Players are numbered 1 and 2 and sit at index number - 1 of
/// players; board and tiles are keyed by hex id and game tile id. The get-only counts below are
/// worked out from tiles and players, so JSON neither reads nor writes them.
/// </summary>
[Serializable]
public class GameData
{
    public uint activePlayer { get; set; }
    public uint myPlayerNumber { get; set; }
    public string gameStatus { get; set; }
    public Dictionary<string, BoardHex> board { get; set; }
    public Dictionary<string, MatchUnit> tiles { get; set; }
    public MatchPlayer[] players { get; set; }
    public uint turnTimeLeft { get; set; }
    public string campaignGameId { get; set; }

    /// <summary>
    /// Ids of the own tiles in hand, in the order of tiles.
    /// </summary>
    public List<string> handTiles { get { return tileIds(true, "hand"); } }

    /// <summary>
    /// Ids of the own tiles still waiting in the deck.
    /// </summary>
    public List<string> deckTiles { get { return tileIds(true, "deck"); } }

    /// <summary>
    /// The opponent's hand size as the server reports it on the opponent's player entry.
    /// </summary>
    public int opponentHandCount
    {
        get
        {
            MatchPlayer opponent = opponentPlayer;
            return opponent == null ? 0 : opponent.handSize;
        }
    }

    public int opponentDeckTileCount { get { return tileIds(false, "deck").Count; } }

    /// <summary>
    /// The opponent's tiles in hand counted from tiles; a local match keeps the whole opponent deck
    /// in hand, so its handSize does not tell.
    /// </summary>
    public int localOpponentHandCount { get { return tileIds(false, "hand").Count; } }

    private MatchPlayer opponentPlayer
    {
        get
        {
            if (players == null)
            {
                return null;
            }
            foreach (MatchPlayer player in players)
            {
                if (player != null && player.playerNumber != myPlayerNumber)
                {
                    return player;
                }
            }
            return null;
        }
    }

    private List<string> tileIds(bool own, string status)
    {
        List<string> ids = new List<string>();
        if (tiles != null)
        {
            foreach (KeyValuePair<string, MatchUnit> tile in tiles)
            {
                if (tile.Value != null && (tile.Value.owner == myPlayerNumber) == own && tile.Value.status == status)
                {
                    ids.Add(tile.Key);
                }
            }
        }
        return ids;
    }
}

/// <summary>
/// A board hex in cube coordinates (x + y + z = 0), its id "x,y,z". special is the terrain
/// (mountain, water, forest, hill, plains, fort, desert, swamp, ruins) or null, tile the game tile
/// id standing on it or null.
/// </summary>
[Serializable]
public class BoardHex
{
    public string boardHexId { get; set; }
    public string special { get; set; }
    public string tile { get; set; }
    public int x { get; set; }
    public int y { get; set; }
    public int z { get; set; }
}

/// <summary>
/// One queued board animation; status names it (turnChange, ownToBoard, opponentToBoard,
/// deckToHand, powerIncrease, powerDecrease, combat, sureDef, sureWin).
/// </summary>
public class BoardUnit
{
    public BoardHex boardHex;
    public string tileId;
    public string status;
    public uint owner;
    public BoardUnit attacker;
    public List<BoardUnit> defenders;

    public BoardUnit(BoardHex pBoardHex, string pTileId, string pStatus, uint pOwner)
    {
        boardHex = pBoardHex;
        tileId = pTileId;
        status = pStatus;
        owner = pOwner;
    }
}

/// <summary>
/// autoplay is "enabled" or "disabled". ranking and the rewards are filled when the match ends.
/// </summary>
[Serializable]
public class MatchPlayer
{
    public uint playerNumber { get; set; }
    public string nick { get; set; }
    public string avatar { get; set; }
    public uint score { get; set; }
    public int handSize { get; set; }
    public string autoplay { get; set; }
    public Ranking ranking { get; set; }
    public MatchReward[] endRewards { get; set; }
    public RewardProduct[] advRewards { get; set; }
}

/// <summary>
/// A reward paid at the end of a match.
/// </summary>
[Serializable]
public class MatchReward
{
    public string rewardId { get; set; }
    public uint coins { get; set; }
    public uint qual { get; set; }
}

/// <summary>
/// What a reward hands out: coins, qual, or number copies of a tile.
/// </summary>
[Serializable]
public class RewardProduct
{
    public uint coins { get; set; }
    public uint qual { get; set; }
    public string tile { get; set; }
    public uint number { get; set; }
}
