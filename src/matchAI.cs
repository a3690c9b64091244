/*
 * Chooses a tile placement for the active player from a GameData snapshot. createAiMove gathers
 * that player's hand tiles and the empty hexes by terrain class. createMoves then scores every
 * allowed tile-and-hex pair: it applies the hex's terrain modifier, places the tile there
 * temporarily and counts the adjacent enemy tiles it would flip, then restores the tile. A score
 * rewards flips, subtracts a rarity cost and adds a small random term. Sorted moves are split at
 * zero, and a 1–100 roll against the AI_SETUP profile picks the top move or a random one from
 * either half.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// A candidate placement: hex id, tile id and score. Higher moveValue is better, and createAiMove
/// returns one of these or null.
/// </summary>
public class AiMove
{
    public string boardHexId;
    public string tileId;
    public Int32 moveValue;

    public AiMove()
    {
    }
}

class matchAI
{
	/// <summary>
	/// Rarity point totals taken from TileFactory. They set each tile's placement cost, the size of
	/// the flip reward and the spread of the random term.
	/// </summary>
	private Int32 COMMON_TOTAL = (Int32)TileFactory.COMMON_TOTAL;
	private Int32 UNCOMMON_TOTAL = (Int32)TileFactory.UNCOMMON_TOTAL;
	private Int32 RARE_TOTAL = (Int32)TileFactory.RARE_TOTAL;
	private Int32 EPIC_TOTAL = (Int32)TileFactory.EPIC_TOTAL;
	
    /// <summary>
    /// Difficulty profile. pBest, pFlip and pSpare are widths of consecutive bands on the 1–100
    /// roll, and the last else branch takes the rolls left over, which equal pPoor because every
    /// profile below sums to 100. tlaFlip is a hand-size threshold: with that many hand tiles or
    /// fewer, any roll past the pBest band picks a random non-negative move.
    /// </summary>
    struct AiDef
    {
        public Int32 pBest;
        public Int32 pFlip;
        public Int32 pSpare;
        public Int32 pPoor;
        public Int32 tlaFlip;
    };

    /// <summary>
    /// Keyed by the aiLevel string passed to createAiMove; an unknown key makes the dictionary
    /// indexer there throw KeyNotFoundException.
    /// </summary>
    private Dictionary<String, AiDef> AI_SETUP = new Dictionary<String, AiDef>();

    public matchAI()
    {
        // pBest 100 covers every roll from 1 to 100, so this profile always plays the top-scoring
        // move.
        AiDef levelBest;
        levelBest = new AiDef();
        levelBest.pBest = 100;
        levelBest.pFlip = 0;
        levelBest.pSpare = 0;
        levelBest.pPoor = 0;
        levelBest.tlaFlip = 6;
        AI_SETUP["master"] = levelBest;

        AiDef levelHard;
        levelHard = new AiDef();
        // Rolls 1–85 take the top move and 86–100 a random non-negative one; no roll reaches the
        // negative half.
        levelHard.pBest = 85;
        levelHard.pFlip = 15;
        levelHard.pSpare = 0;
        levelHard.pPoor = 0;
        levelHard.tlaFlip = 3;
        AI_SETUP["hard"] = levelHard;

        AiDef levelNormal;
        levelNormal = new AiDef();
        levelNormal.pBest = 70;
        levelNormal.pFlip = 20;
        levelNormal.pSpare = 10;
        levelNormal.pPoor = 0;
        levelNormal.tlaFlip = 3;
        AI_SETUP["normal"] = levelNormal;

        AiDef levelMedium;
        levelMedium = new AiDef();
        levelMedium.pBest = 60;
        levelMedium.pFlip = 20;
        levelMedium.pSpare = 20;
        levelMedium.pPoor = 0;
        levelMedium.tlaFlip = 2;
        AI_SETUP["medium"] = levelMedium;

        AiDef levelEasy;
        levelEasy = new AiDef();
        levelEasy.pBest = 30;
        levelEasy.pFlip = 30;
        levelEasy.pSpare = 20;
        levelEasy.pPoor = 20;
        levelEasy.tlaFlip = 1;
        AI_SETUP["easy"] = levelEasy;

        AiDef levelStupid;
        levelStupid = new AiDef();
        levelStupid.pBest = 10;
        levelStupid.pFlip = 40;
        levelStupid.pSpare = 30;
        levelStupid.pPoor = 20;
        levelStupid.tlaFlip = 1;
        AI_SETUP["stupid"] = levelStupid;

        AiDef levelTutorial;
        levelTutorial = new AiDef();
        // Because pBest and pFlip are 0 and tlaFlip never matches, play always comes from the
        // negative half. Rolls 1–60 take its best move and 61–100 a random one; if that half is
        // empty, the overall best is used instead.
        levelTutorial.pBest = 0;
        levelTutorial.pFlip = 0;
        levelTutorial.pSpare = 60;
        levelTutorial.pPoor = 40;
        levelTutorial.tlaFlip = 0;
        AI_SETUP["tutorial"] = levelTutorial;

        AiDef levelTutorial2;
        levelTutorial2 = new AiDef();
        levelTutorial2.pBest = 0;
        levelTutorial2.pFlip = 60;
        levelTutorial2.pSpare = 40;
        levelTutorial2.pPoor = 0;
        levelTutorial2.tlaFlip = 1;
        AI_SETUP["tutorial2"] = levelTutorial2;

        AiDef levelTutorial3;
        levelTutorial3 = new AiDef();
        levelTutorial3.pBest = 20;
        levelTutorial3.pFlip = 40;
        levelTutorial3.pSpare = 40;
        levelTutorial3.pPoor = 0;
        levelTutorial3.tlaFlip = 2;
        AI_SETUP["tutorial3"] = levelTutorial3;

        AiDef levelTutorial4;
        levelTutorial4 = new AiDef();
        levelTutorial4.pBest = 40;
        levelTutorial4.pFlip = 30;
        levelTutorial4.pSpare = 30;
        levelTutorial4.pPoor = 0;
        levelTutorial4.tlaFlip = 2;
        AI_SETUP["tutorial4"] = levelTutorial4;
    }

    /// <summary>
    /// Tiles still in the active player's hand, in dictionary enumeration order. These are the only
    /// candidates, so an empty list makes createAiMove return null.
    /// </summary>
    private List<MatchUnit> getHandTiles(GameData game)
    {
        List<MatchUnit> retList = new List<MatchUnit>();
        foreach(KeyValuePair<String, MatchUnit> u in game.tiles)
        {
            if(u.Value.owner == game.activePlayer && u.Value.status == "hand")
            {
                retList.Add(u.Value);
            }
        }
        return retList;
    }

    /// <summary>
    /// Empty hexes open to any tile: everything except mountain and water, including hill, forest
    /// and other terrain whose modifiers apply later.
    /// </summary>
    private List<BoardHex> getFreeNormalHexes(GameData game)
    {
        List<BoardHex> retList = new List<BoardHex>();
        foreach(KeyValuePair<String, BoardHex> h in game.board)
        {
	        if(h.Value.tile == null) 
	        {
	            if(h.Value.special != "mountain" && h.Value.special != "water") {
		            retList.Add(h.Value);
	            }
	        }
        }
        return retList;
    }

    /// <summary>
    /// Empty water hexes; createAiMove tries only swimming or flying tiles on these.
    /// </summary>
    private List<BoardHex> getFreeWaterHexes(GameData game)
    {
        List<BoardHex> retList = new List<BoardHex>();
        foreach(KeyValuePair<String, BoardHex> h in game.board)
        {
            if(h.Value.tile == null) 
            {
                if(h.Value.special == "water") {
                    retList.Add(h.Value);
                }
            }
        }
        return retList;
    }

    /// <summary>
    /// Empty mountain hexes; createAiMove tries only flying tiles on these.
    /// </summary>
    private List<BoardHex> getFreeMountainHexes(GameData game)
    {
        List<BoardHex> retList = new List<BoardHex>();
        foreach(KeyValuePair<String, BoardHex> h in game.board)
        {
            if(h.Value.tile == null) 
            {
                if(h.Value.special == "mountain") {
                    retList.Add(h.Value);
                }
            }
        }
        return retList;
    }

    /// <summary>
    /// Raises all six sides by one and recomputes totalPower from them. For example, sides
    /// 2,3,1,4,2,2 (total 14) become 3,4,2,5,3,3 (total 20).
    /// </summary>
    private void addBonusToTile( MatchUnit tile )
    {
		tile.power.ne 	= tile.power.ne + 1;
		tile.power.s 	= tile.power.s 	+ 1;
		tile.power.se 	= tile.power.se + 1;
		tile.power.sw 	= tile.power.sw + 1;
		tile.power.nw 	= tile.power.nw + 1;
		tile.power.n 	= tile.power.n 	+ 1;
		tile.totalPower = tile.power.ne + tile.power.s + tile.power.se + tile.power.sw + tile.power.nw + tile.power.n;
    }

    /// <summary>
    /// Lowers each side by one with a floor of 1. The int cast before subtracting stops a UInt32
    /// side of 0 from wrapping around; such a side becomes 1 instead. So 3 becomes 2 and 1 stays 1.
    /// </summary>
    private void decreaseMinusFromTile( MatchUnit tile )
    {
		tile.power.ne 	= (UInt32)(Mathf.Max(1, (int)tile.power.ne - 1));
		tile.power.s 	= (UInt32)(Mathf.Max(1, (int)tile.power.s  - 1));
		tile.power.se 	= (UInt32)(Mathf.Max(1, (int)tile.power.se - 1));
		tile.power.sw 	= (UInt32)(Mathf.Max(1, (int)tile.power.sw - 1));
		tile.power.nw 	= (UInt32)(Mathf.Max(1, (int)tile.power.nw - 1));
		tile.power.n 	= (UInt32)(Mathf.Max(1, (int)tile.power.n  - 1));
		tile.totalPower = tile.power.ne + tile.power.s + tile.power.se + tile.power.sw + tile.power.nw + tile.power.n;
    }

    /// <summary>
    /// Applies at most one terrain modifier, in place. Hill, forest and plains judge the tile's
    /// type; fort raises every tile. Desert, swamp and ruins judge the tile's special (flying,
    /// swimming or none). Tiles outside a terrain's rule, and terrains not listed, are left
    /// unchanged.
    /// </summary>
    private void handleSpecialBonuses(BoardHex targetHex, MatchUnit tile)
    {
		if(targetHex.special == "hill") 
		{
			if(tile.type == "ranged")
			{
				addBonusToTile( tile );
			}
			else if(tile.type == "cavalry")
			{
				decreaseMinusFromTile( tile );
			}
		}
		else if(targetHex.special == "forest") 
		{
			if(tile.type == "infantry")
			{
				addBonusToTile( tile );
			}
			else if(tile.type == "ranged")
			{
				decreaseMinusFromTile( tile );
			}
		}
		else if(targetHex.special == "plains") 
		{
			if(tile.type == "cavalry")
			{
				addBonusToTile( tile );
			}
			else if(tile.type == "infantry")
			{
				decreaseMinusFromTile( tile );
			}
		}
		else if(targetHex.special == "fort") 
		{
			addBonusToTile( tile );
		}
		else if(targetHex.special == "desert") 
		{
    		if(tile.special == "flying")
			{
				addBonusToTile( tile );
			}
			else if(tile.special == "swimming")
			{
				decreaseMinusFromTile( tile );
			}
		}
		else if(targetHex.special == "swamp") 
		{
    		if(tile.special == "swimming")
			{
				addBonusToTile( tile );
			}
			else if(tile.special == null)
			{
	        	// A null special means the tile has none; flying tiles on swamp get neither the
	        	// bonus nor the penalty.
	        	decreaseMinusFromTile( tile );
			}
		}
		else if(targetHex.special == "ruins") 
		{
			if(tile.special == null)
			{
				addBonusToTile( tile );
			}
			else if(tile.special == "flying")
			{
				decreaseMinusFromTile( tile );
			}
		}
    }

    /// <summary>
    /// Decides whether a placed tile takes one neighbour. Strictly higher facing power wins. On a
    /// tie, the attacker's type must beat the defender's in the cycle infantry, cavalry, ranged,
    /// infantry. At 4 against 4, cavalry attacking ranged flips, but ranged attacking cavalry does
    /// not.
    /// </summary>
    private Boolean isFlippedHex(string attackerGTId, string defenderGTId, Int32 attackerPower, Int32 defenderPower, string attackerType, string defenderType)
    {
        Boolean flip = false;
        if(attackerPower > defenderPower) {
            flip = true;
        }
        else if(attackerPower == defenderPower) {
            if(attackerType == "infantry" && defenderType == "cavalry" ||
                attackerType == "cavalry" && defenderType == "ranged" ||
                attackerType == "ranged" && defenderType == "infantry") {
                        flip = true;
            }
        }
        return flip;
    }

    /// <summary>
    /// Counts, from 0 to 6, the adjacent enemy tiles this tile would flip at its current location.
    /// Each side is compared with the touching opposite side of the neighbour: sw with ne, n with
    /// s, se with nw, and the reverse. Only a count is returned; no owner is changed.
    /// </summary>
    private Int32 calculateFlippedTiles(string targetGTId, MatchUnit targetTile, Dictionary<string, MatchUnit> tiles)
    {
        Dictionary<string, string> neighboringEnemyTileIds = getNeighboringEnemyTileIds(targetTile, tiles);
        Int32 amount = 0;
		if(neighboringEnemyTileIds["sw"] != null && isFlippedHex(targetGTId, neighboringEnemyTileIds["sw"], (Int32)targetTile.power.sw, (Int32)tiles[neighboringEnemyTileIds["sw"]].power.ne, targetTile.type, tiles[neighboringEnemyTileIds["sw"]].type) ) {
            amount++;
        }
        if(neighboringEnemyTileIds["ne"] != null && isFlippedHex(targetGTId, neighboringEnemyTileIds["ne"], (Int32)targetTile.power.ne, (Int32)tiles[neighboringEnemyTileIds["ne"]].power.sw, targetTile.type, tiles[neighboringEnemyTileIds["ne"]].type) ) {
            amount++;
        }
        if(neighboringEnemyTileIds["se"] != null && isFlippedHex(targetGTId, neighboringEnemyTileIds["se"], (Int32)targetTile.power.se, (Int32)tiles[neighboringEnemyTileIds["se"]].power.nw, targetTile.type, tiles[neighboringEnemyTileIds["se"]].type) ) {
            amount++;
        }
        if(neighboringEnemyTileIds["nw"] != null && isFlippedHex(targetGTId, neighboringEnemyTileIds["nw"], (Int32)targetTile.power.nw, (Int32)tiles[neighboringEnemyTileIds["nw"]].power.se, targetTile.type, tiles[neighboringEnemyTileIds["nw"]].type) ) {
            amount++;
        }
        if(neighboringEnemyTileIds["n"] != null && isFlippedHex(targetGTId, neighboringEnemyTileIds["n"], (Int32)targetTile.power.n, (Int32)tiles[neighboringEnemyTileIds["n"]].power.s, targetTile.type, tiles[neighboringEnemyTileIds["n"]].type) ) {
            amount++;
        }
        if(neighboringEnemyTileIds["s"] != null && isFlippedHex(targetGTId, neighboringEnemyTileIds["s"], (Int32)targetTile.power.s, (Int32)tiles[neighboringEnemyTileIds["s"]].power.n, targetTile.type, tiles[neighboringEnemyTileIds["s"]].type) ) {
            amount++;
        }
        return amount;
    }

    /// <summary>
    /// Maps each of the six directions to the id of an enemy board tile at that hex offset, or to
    /// null. All six keys are seeded first, so calculateFlippedTiles can index every direction
    /// without a missing-key error.
    /// </summary>
    private Dictionary<string, string> getNeighboringEnemyTileIds(MatchUnit targetTile, Dictionary<string, MatchUnit> tiles)
    {
        Dictionary<string, string> retVal = new Dictionary<string, string>();
        retVal["sw"] = null;
        retVal["ne"] = null;
        retVal["se"] = null;
        retVal["nw"] = null;
        retVal["n"] = null;
        retVal["s"] = null;
        foreach(KeyValuePair<String, MatchUnit> t in tiles)
        {
            // The tile being scored is still in the hand and has the same owner, so it never finds
            // itself as a neighbour.
            if(t.Value.status == "board" && t.Value.owner != targetTile.owner) {
                // Offsets are on the location's x/y/z coordinates: sw is y−1,z+1; ne y+1,z−1; se
                // x+1,z−1; nw x−1,z+1; n x−1,y+1; s x+1,y−1.
                if(t.Value.location.y == targetTile.location.y - 1 && t.Value.location.z == targetTile.location.z + 1) {
                    retVal["sw"] = t.Value.tileId;
                }
                else if(t.Value.location.y == targetTile.location.y + 1 && t.Value.location.z == targetTile.location.z - 1) {
                    retVal["ne"] = t.Value.tileId;
                }
                else if(t.Value.location.x == targetTile.location.x + 1 && t.Value.location.z == targetTile.location.z - 1) {
                    retVal["se"] = t.Value.tileId;
                }
                else if(t.Value.location.x == targetTile.location.x - 1 && t.Value.location.z == targetTile.location.z + 1) {
                    retVal["nw"] = t.Value.tileId;
                }
                else if(t.Value.location.x == targetTile.location.x - 1 && t.Value.location.y == targetTile.location.y + 1) {
                    retVal["n"] = t.Value.tileId;
                }
                else if(t.Value.location.x == targetTile.location.x + 1 && t.Value.location.y == targetTile.location.y - 1) {
                    retVal["s"] = t.Value.tileId;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Cost of spending the tile, looked up by rarity 1–4; any other rarity costs 0, so such a tile
    /// scores only on flips and the random term.
    /// </summary>
    private Int32 calculateTileValue(MatchUnit tile)
    {
        if(tile.rarity == 1) {
            return COMMON_TOTAL;
        }
        else if(tile.rarity == 2) {
            return UNCOMMON_TOTAL;
        }
        else if(tile.rarity == 3) {
            return RARE_TOTAL;
        }
        else if(tile.rarity == 4) {
            return EPIC_TOTAL;
        }
        return 0;
    }

    /// <summary>
    /// Appends one AiMove per hex for this tile and adds nothing if hexes is empty. The tile's
    /// power and location are changed during each trial and restored afterwards.
    /// </summary>
    private void createMoves(List<AiMove> moves, List<BoardHex> hexes, MatchUnit tile, string gameTileId, Dictionary<string, MatchUnit> tiles)
    {
        Int32 weightValue = 10;
        // One flip is worth EPIC_TOTAL×10, while the tile's cost is its rarity total×10. Provided
        // EPIC_TOTAL is the largest total, one flip at least offsets any tile's cost.
        Int32 flippingValue = EPIC_TOTAL*weightValue;
        // The random spread is the common-to-uncommon gap ×10, so noise can reorder moves by about
        // one rarity step.
        Int32 rndMod = (UNCOMMON_TOTAL-COMMON_TOTAL)*weightValue;
        for(Int32 i=0; i<hexes.Count; i++) {
            BoardHex boardHex = hexes[i];
            // Copy of the base sides, taken before the terrain modifier changes them in place.
            var origTilePower = new UnitPowers();
            origTilePower.ne = tile.power.ne;
            origTilePower.s = tile.power.s;
            origTilePower.se = tile.power.se;
            origTilePower.sw = tile.power.sw;
            origTilePower.nw = tile.power.nw;
            origTilePower.n = tile.power.n;
            handleSpecialBonuses(boardHex, tile);
            // Placing the tile on the candidate hex gives getNeighboringEnemyTileIds its
            // coordinates.
            tile.location = boardHex;
            Int32 flippedTiles = calculateFlippedTiles(gameTileId, tile, tiles);
            // Restored before scoring, and totalPower with them; calculateTileValue uses only
            // rarity.
            tile.power = origTilePower;
            tile.totalPower = tile.sumPower();
            // With EPIC_TOTAL 30 and a tile total of 20, two flips give 600 − 200 = 400, and no
            // flips give −200, each plus 0..rndMod. The +1 makes rndMod itself reachable, since
            // the int Range excludes its maximum.
            Int32 moveValue = (flippingValue*flippedTiles) - (weightValue*calculateTileValue(tile)) + UnityEngine.Random.Range(0, rndMod+1);
            var move = new AiMove();
            move.boardHexId = boardHex.boardHexId;
            move.tileId = gameTileId;
            move.moveValue = moveValue;
            moves.Add(move);
        }
        // Clears the trial location once every hex has been tried, so the hand tile does not keep
        // pointing at a board hex.
        tile.location = null;
    }

    private void SortMoves(List<AiMove> moves)
    {
        // Descending by moveValue; List.Sort is not stable, so equal scores may come out in any
        // order.
        moves.Sort(
        delegate(AiMove h1, AiMove h2)
        {
            return h2.moveValue - h1.moveValue;
        }
        );
    }

    /// <summary>
    /// Returns null when the hand is empty or no free hex accepts any hand tile. aiLevel must be a
    /// key of AI_SETUP.
    /// </summary>
    public AiMove createAiMove(string aiLevel, GameData game)
    {
        Debug.Log("**createAiMove** " + game.activePlayer + " : " + game.myPlayerNumber);
        List<MatchUnit> handTiles = getHandTiles(game);
        List<BoardHex> normalBoardHexes = getFreeNormalHexes(game);
        List<BoardHex> waterBoardHexes = getFreeWaterHexes(game);
        List<BoardHex> mountainBoardHexes = getFreeMountainHexes(game);
        List<AiMove> moves = new List<AiMove>();
        for (Int32 t = 0; t<handTiles.Count; t++) {
            MatchUnit tile = handTiles[t];
            String gameTileId = handTiles[t].tileId;
            // Each tile tries normal hexes, water is added for swimming and flying tiles, and
            // mountains for flying tiles only, so no hex appears twice for one tile.
            createMoves(moves, normalBoardHexes, tile, gameTileId, game.tiles);
            if(tile.special == "swimming" || tile.special == "flying") {
                createMoves(moves, waterBoardHexes, tile, gameTileId, game.tiles);
            }
            if(tile.special == "flying") {
                createMoves(moves, mountainBoardHexes, tile, gameTileId, game.tiles);
            }
        }
        SortMoves(moves);
        List<AiMove> flippedTilesMoves = new List<AiMove>();
        List<AiMove> spareTilesMoves = new List<AiMove>();
        // Both halves keep the descending order after the split, so index 0 of each holds that
        // half's best move.
        for (Int32 i = 0; i<moves.Count; i++) {
            if(moves[i].moveValue >= 0) {
                flippedTilesMoves.Add(moves[i]);
            }
            else {
                spareTilesMoves.Add(moves[i]);
            }
        }
        // An empty half borrows the overall best move, so the indexing below always finds an
        // element.
        if(flippedTilesMoves.Count == 0 && moves.Count > 0) {
            flippedTilesMoves.Add(moves[0]);
        }
        if(spareTilesMoves.Count == 0 && moves.Count > 0) {
            spareTilesMoves.Add(moves[0]);
        }
        // The int Range excludes its upper bound, giving 1–100.
        Int32 roll = UnityEngine.Random.Range(1, 101);
        if(moves.Count > 0) {
            AiMove move;
            // roll < pBest + 1 means roll ≤ pBest; each later test extends the range by the next
            // band.
            if(roll < AI_SETUP[aiLevel].pBest + 1) {
                move = flippedTilesMoves[0];
            }
            else if(roll < AI_SETUP[aiLevel].pBest + AI_SETUP[aiLevel].pFlip + 1 || 
                AI_SETUP[aiLevel].tlaFlip >= handTiles.Count) {
                    // This branch also catches small hands. With normal (pBest 70, tlaFlip 3) and
                    // three hand tiles, every roll from 71 to 100 lands here. A tlaFlip of 0 never
                    // matches, since moves need at least one hand tile.
                    Int32 rndIndex = UnityEngine.Random.Range(0, flippedTilesMoves.Count);
                move = flippedTilesMoves[rndIndex];
            }
            else if(roll < AI_SETUP[aiLevel].pBest + AI_SETUP[aiLevel].pFlip + AI_SETUP[aiLevel].pSpare + 1) {
                // Best negative-valued move, or the overall best when no move is negative.
                move = spareTilesMoves[0];
            }
            else {
                    // Remaining rolls, the pPoor band, take a random negative-valued move.
                    Int32 rndIndex = UnityEngine.Random.Range(0, spareTilesMoves.Count);
                move = spareTilesMoves[rndIndex];
            }
            return move;
        }
        return null;
    }
}
