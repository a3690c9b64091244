using UnityEngine;
using System.Collections;
using System;
using JsonFx.Json;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Local match controller.
/// </summary> 
public class LocalMatchController : MonoBehaviour
{

	/// <summary>
	/// Holds the whole live match state. Messages sent out always get a copy made by CloneGameData,
	/// never this object itself.
	/// </summary>
	GameData demoGameData = new GameData ();
	matchAI AI = new matchAI ();
	int startingPlayer = 1;
	int MIN_BLOCKING_HEXES = 4;
	int MAX_BLOCKING_HEXES = 10;
	int MIN_BONUS_HEXES;
	int MAX_BONUS_HEXES = 5;

	//Keep track for the waiting coroutine if it needs to be stopped
	Coroutine autoplayWait;

	/// <summary>
	/// Each match tile and each board hex is looked up by a string id. The match state keeps those
	/// ids as dictionary keys, so each one must be unique within its dictionary.
	/// </summary>
	private struct AiDef
	{
		public int pBest;
		public int pFlip;
		public int pSpare;
		public int pPoor;
		public int tlaFlip;
	}

	private struct Move
	{
		public string boardHexId;
		public string gameTileId;
		public int moveValue;
	}

	private struct validityReturn
	{
		public bool isIllegalMove;
		public string cause;
	}

	private LocalMatchController ()
	{
	}

	void Start ()
	{
	}

	private string parseGameMessageString ()
	{
		return JsonWriter.Serialize (new ServerMessageGameData {
			game = demoGameData
		});
	}

	private void copyUnit (UnitTile unitTo, UnitTile unitFrom)
	{
		unitTo.type = unitFrom.type;
		unitTo.exp = unitFrom.exp;
		unitTo.level = unitFrom.level;
		unitTo.maxStrength = unitFrom.maxStrength;
		unitTo.maxTotalPower = unitFrom.maxTotalPower;
		unitTo.name = unitFrom.name;
		unitTo.origin = unitFrom.origin;
		unitTo.power.n = unitFrom.power.n;
		unitTo.power.ne = unitFrom.power.ne;
		unitTo.power.nw = unitFrom.power.nw;
		unitTo.power.s = unitFrom.power.s;
		unitTo.power.se = unitFrom.power.se;
		unitTo.power.sw = unitFrom.power.sw;
		unitTo.rarity = unitFrom.rarity;
		//No bug here, star shared as immutable
		unitTo.special = unitFrom.special;
		unitTo.strength = unitFrom.strength;
		unitTo.totalPower = unitFrom.totalPower;
		unitTo.tileId = unitFrom.tileId;
		unitTo.timeStamp = unitFrom.timeStamp;
		unitTo.age = unitFrom.age;
		unitTo.sacValue = unitFrom.sacValue;
	}

	private void copyMatchUnit (MatchUnit unitTo, MatchUnit unitFrom)
	{
		copyUnit (unitTo, unitFrom);
		unitTo.owner = unitFrom.owner;
		unitTo.status = unitFrom.status;
	}

	/// <summary>
	/// The power object is created first because copyUnit writes into unitTo.power field by field
	/// and would fail on a null power. The location is not copied here, so a cloned tile has no
	/// location.
	/// </summary>
	private MatchUnit cloneMatchUnit (MatchUnit unit)
	{
		MatchUnit clone = new MatchUnit ();
		clone.power = new UnitPowers ();
		copyMatchUnit (clone, unit);
		return clone;
	}

	private MatchUnit createMatchUnitFromUnit (UnitTile unit, uint owner, string gameTileId, string status, BoardHex location)
	{
		MatchUnit createdUnit = new MatchUnit ();
		createdUnit.power = new UnitPowers ();
		copyUnit (createdUnit, unit);
		createdUnit.tileId = gameTileId;
		createdUnit.owner = owner;
		createdUnit.status = status;
		createdUnit.location = location;
		return createdUnit;
	}

	/// <summary>
	/// Hexes and tiles are rebuilt as new objects, so later moves on demoGameData do not change
	/// what was already sent. Tile and special are strings and are shared as they are.
	/// </summary>
	private GameData CloneGameData (GameData data)
	{
		GameData clone = new GameData ();
		clone.activePlayer = data.activePlayer;
		if (data.board != null) {
			clone.board = new Dictionary<string, BoardHex> ();
			foreach (KeyValuePair<string, BoardHex> pair in data.board) {
				BoardHex hex = new BoardHex ();
				hex.boardHexId = pair.Value.boardHexId;
				hex.special = pair.Value.special;
				hex.tile = pair.Value.tile;
				hex.x = pair.Value.x;
				hex.y = pair.Value.y;
				hex.z = pair.Value.z;
				clone.board.Add (pair.Key, hex);
			}
		}
		clone.gameStatus = data.gameStatus;
		clone.myPlayerNumber = data.myPlayerNumber;
		if (data.players != null) {
			clone.players = new MatchPlayer[data.players.Length];
			for (int i = 0; i < data.players.Length; i++) {
				MatchPlayer player = new MatchPlayer ();
				player.autoplay = data.players [i].autoplay;
				player.avatar = data.players [i].avatar;
				player.handSize = data.players [i].handSize;
				player.nick = data.players [i].nick;
				player.playerNumber = data.players [i].playerNumber;
				player.score = data.players [i].score;
				if (data.players [i].ranking != null) {
					Ranking ranking = data.players [i].ranking;
					player.ranking = new Ranking { score = ranking.score, previousScore = ranking.previousScore, lastResult = ranking.lastResult,
						games = ranking.games, league = ranking.league, currentRank = ranking.currentRank };
				}
				clone.players [i] = player;
			}
		}
		if (data.tiles != null) {
			clone.tiles = new Dictionary<string, MatchUnit> ();
			foreach (KeyValuePair<string, MatchUnit> pair in data.tiles) {
				MatchUnit tile = cloneMatchUnit (pair.Value);
				clone.tiles.Add (pair.Key, tile);
			}
		}
		clone.turnTimeLeft = data.turnTimeLeft;
		clone.campaignGameId = data.campaignGameId;
		return clone;
	}

	//START MATCH-----------------------------------------------------------------
	/// <see cref="MatchMakingController.startMatchMaking()"/>
	public void startMatchmaking ()
	{
		StartCoroutine (lazyMatchmaking ());
	}

	/// <summary>
	/// The match is built here, and the built state is announced as a message that carries a copy
	/// of it. If the computer starts, it makes its first move once the Match scene is active.
	/// </summary>
	private IEnumerator lazyMatchmaking ()
	{
		Debug.Log ("Local match - startMatchmaking");
		//Lead time
		yield return new WaitForSeconds (2.0f);

		//Set up match preconditions
		DeckEditorController deck = Engine.Instance.deckEditorController;
		PlayerController playerCont = Engine.Instance.playerController;
		// An empty deck gives no units to mirror, so matchmaking stops before any match state is
		// created.
		if (deck.deckUnitCount <= 0) {
			ServerMessageMatchMakingFailed.createMessage (new ServerMessageMatchMakingFailed { cause = "NoDeck" });
			yield break;
		}
		//PREPARE REQUIRED GAMEDATA FIELDS
		//MatchPlayers
		demoGameData.players = new MatchPlayer[2];
		demoGameData.players [0] = new MatchPlayer ();
		demoGameData.players [1] = new MatchPlayer ();

		//Player info: Set up existing player (2) and opponent (1)
		demoGameData.players [0].nick = "Raranimus";
		demoGameData.players [0].score = 6;
		demoGameData.players [0].avatar = "Raranimus";
		// Every AI tile starts in hand (see below), so the AI's hand is the whole mirrored deck.
		demoGameData.players [0].handSize = deck.deckUnitCount;
		demoGameData.players [0].playerNumber = 1;

		demoGameData.players [1].nick = playerCont.player.nick;
		demoGameData.players [1].score = 6;
		demoGameData.players [1].avatar = playerCont.player.avatar;
		demoGameData.players [1].handSize = 4;
		demoGameData.players [1].playerNumber = 2;
		demoGameData.players [1].autoplay = "disabled";
		// A practice match leaves the ranking as it is; the end of the match reads it.
		demoGameData.players [1].ranking = playerCont.player.ranking;

		//Decide who starts, active player starts out with 1 bonus unit, total units:10
		startingPlayer = UnityEngine.Random.Range (1, 3);
		demoGameData.activePlayer = (uint)startingPlayer;

		// The starting player gets one extra point, so the scores start at 7 and 6.
		demoGameData.players [demoGameData.activePlayer - 1].score += 1;

		//Tiles
		//First select random deck units for player

		demoGameData.tiles = new Dictionary<string, MatchUnit> ();

		// Ids are handed out in turn, so the player's units get odd ids (1, 3, 5, ...) and the
		// mirrored AI units get even ids (2, 4, 6, ...).
		int iGameTileId = 1;
		string sGameTileId = iGameTileId.ToString ();

		// Drawing deckUnitCount distinct values from 0 to deckUnitCount-1 gives a shuffled order
		// of the whole deck.
		int[] deckIndexes = generateIndexSet (0, deck.deckUnitCount, deck.deckUnitCount, null);
		for (int i = 0; i < deck.deckUnitCount; i++) {
			string deckTileId = deck.DeckIdByIndex (deckIndexes [i]);
			UnitTile unit = deck.GetTileById (deckTileId);
			//Player unit
			sGameTileId = iGameTileId.ToString ();
			MatchUnit playerUnit = createMatchUnitFromUnit (unit, 2, sGameTileId, "hand", null);
			// Only the first four shuffled units start in hand, which matches handSize 4. The rest
			// wait with status "deck" and are drawn one per play.
			if (i >= 4) {
				playerUnit.status = "deck";
			}
			demoGameData.tiles [sGameTileId] = playerUnit;
			iGameTileId++;
			//AI unit, opponent matching player unit
			sGameTileId = iGameTileId.ToString ();
			// The AI tile copies the rarity and level of the player's unit, so both sides have
			// matching strength. Every AI tile starts in "hand".
			MatchUnit opponentUnit = TileFactory.createTile (sGameTileId, (int)playerUnit.rarity, null, -1, (int)playerUnit.level);
			opponentUnit.owner = 1;
			opponentUnit.status = "hand";
			demoGameData.tiles [sGameTileId] = opponentUnit;
			iGameTileId++;

			//Lead time to give time for generating tile bitmaps
			yield return null;
		}

		//Board, corners and sides selected semi-randomly with predefined number of special and blocking hexes
		demoGameData.board = getBasicGameboard ();

		//MyPlayerNumber, just mark the local player
		demoGameData.myPlayerNumber = 2;

		//GameStatus - started
		demoGameData.gameStatus = "playersFull";

		yield return null;

		ServerMessageGameData.createMessage (new ServerMessageGameData { game = CloneGameData (demoGameData) });

		//If computer player starts, just need to call challenger's AI to play a unit
		if (demoGameData.activePlayer != demoGameData.myPlayerNumber) {
			//Delay playing to give time for Engine to catch up and go to Match scene
			while (SceneManager.GetActiveScene ().name != "Match") {
				yield return new WaitForEndOfFrame ();
			}
			yield return new WaitForSeconds (2.0f);

			AiMove move = AI.createAiMove ("master", demoGameData);
			LocalPlayUnit ((int)demoGameData.activePlayer - 1, move.tileId, move.boardHexId);
		}
	}

	private Dictionary<string, BoardHex> getBasicGameboard ()
	{
		//Select random blocking and special hexes, so select a random entry in entiregameboard and replace it with
		Dictionary<string, BoardHex> gameBoard = getPlainGameboard ();

		//Blocking and special hexes
		int[] blockingHexIndexes = generateIndexSet (1, 18, UnityEngine.Random.Range (MIN_BLOCKING_HEXES, MAX_BLOCKING_HEXES), null);
		// The blocking indexes are passed as the exclude list, so no hex gets both a blocking and
		// a bonus terrain.
		int[] bonusHexIndexes = generateIndexSet (1, 18, UnityEngine.Random.Range (MIN_BONUS_HEXES, MAX_BONUS_HEXES), blockingHexIndexes);

		int i = 1;
		foreach (KeyValuePair<string, BoardHex> pair in gameBoard) {
			for (int n = 0; n < blockingHexIndexes.Length; n++) {
				if (blockingHexIndexes [n] == i) {
					if (UnityEngine.Random.Range (1, 3) == 1) {
						pair.Value.special = "mountain";
					} else {
						pair.Value.special = "water";
					}
				}
			}
			for (int n = 0; n < bonusHexIndexes.Length; n++) {
				if (bonusHexIndexes [n] == i) {
					// With the upper bound excluded this gives 1 to 7.
					int random = UnityEngine.Random.Range (1, 8);
					if (random == 1) {
						pair.Value.special = "forest";
					} else if (random == 2) {
						pair.Value.special = "hill";
					} else if (random == 3) {
						pair.Value.special = "plains";
					} else if (random == 4) {
						pair.Value.special = "ruins";
					} else if (random == 5) {
						pair.Value.special = "swamp";
					} else if (random == 6) {
						pair.Value.special = "desert";
					} else {
						pair.Value.special = "fort";
					}
				}
			}
			i += 1;
		}
		return gameBoard;
	}

	/// <summary>
	/// Hexes use cube coordinates where x + y + z is always 0. The 19 hexes form the centre, a ring
	/// of 6, and 12 more at distance 2.
	/// </summary>
	private Dictionary<string, BoardHex> getPlainGameboard ()
	{
		Dictionary<string, BoardHex> gameBoard = new Dictionary<string, BoardHex> ();

		BoardHex boardHex = null;

		//1
		boardHex = CreatePlainBoardHex (0, 0, 0);
		gameBoard [boardHex.boardHexId] = boardHex;


		//6
		boardHex = CreatePlainBoardHex (0, 1, -1);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (1, 0, -1);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (1, -1, 0);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (0, -1, 1);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (-1, 0, 1);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (-1, 1, 0);
		gameBoard [boardHex.boardHexId] = boardHex;

		//12
		boardHex = CreatePlainBoardHex (-2, 1, 1);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (-1, 2, -1);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (1, 1, -2);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (2, -1, -1);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (1, -2, 1);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (-1, -1, 2);
		gameBoard [boardHex.boardHexId] = boardHex;

		//18
		boardHex = CreatePlainBoardHex (-2, 0, 2);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (0, 2, -2);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (2, 0, -2);
		gameBoard [boardHex.boardHexId] = boardHex;

		boardHex = CreatePlainBoardHex (0, -2, 2);
		gameBoard [boardHex.boardHexId] = boardHex;

		return gameBoard;
	}

	private BoardHex CreatePlainBoardHex (int x, int y, int z)
	{
		return new BoardHex () {
			boardHexId = x + "," + y + "," + z,
			x = x,
			y = y,
			z = z
		};
	}

	/// <summary>
	/// Returns aSize distinct values from aMin up to aMax-1, none of them in excludeList. If aSize
	/// is larger than the values left, the while loop never ends.
	/// </summary>
	private int[] generateIndexSet (int aMin, int aMax, int aSize, int[] excludeList)
	{
		int[] indexSet = new int[aSize];

		for (int i = 0; i < indexSet.Length; i++) {

			bool set = true;
			int randomIndex = aMin;

			//Go over the generated rands and check if a duplicate was already found
			while (set) {
				// The draw is repeated until it hits neither an earlier pick nor an excluded
				// value.
				randomIndex = UnityEngine.Random.Range (aMin, aMax);
				set = false;
				for (int j = 0; j < i; j++) {
					if (indexSet [j] == randomIndex) {
						set = true;
					}
				}
				//Check excludeList
				if (excludeList != null && !set) {
					for (int k = 0; k < excludeList.Length; k++) {
						if (excludeList [k] == randomIndex) {
							set = true;
						}
					}
				}
			}
			indexSet [i] = randomIndex;
		}
		return indexSet;
	}

	/// <summary>
	/// Later failed checks overwrite the cause, so the reported cause is the last one that failed.
	/// The owner and terrain checks run only when nothing failed before them. An unknown boardHexId
	/// or gameTileId throws KeyNotFoundException at the dictionary lookup.
	/// </summary>
	private validityReturn checkMoveValidity (int playerIndex, string gameTileId, string boardHexId)
	{
		bool isIllegalMove = false;
		string cause = "notDefined";

		//Validity of move
		int currIndex = playerIndex;
		int otherIndex = 0;

		if (currIndex == 0)
			otherIndex = 1;

		GameData data = demoGameData;

		//It's illegal if game is not one of these 2 states
		if (data.gameStatus != "playersFull"
		    && data.gameStatus != "gameStarted") {
			isIllegalMove = true;
			cause = "illegalGameState";
		} else {
			//Player active, activePlayer is 1 or 2, so not zero indexed
			if (data.activePlayer != (data.players [currIndex].playerNumber)) {
				isIllegalMove = true;
				cause = "notPlayersTurn";
			}
			//Valid gameTileId and board hex
			BoardHex targetHex = data.board [boardHexId];
			if (targetHex == null || targetHex.tile != null) {
				isIllegalMove = true;
				cause = "hexAlreadyOccupied";
			}
			if (data.tiles [gameTileId] == null) {
				isIllegalMove = true;
				cause = "illegalTileId";
			}
			//Player's own tile 
			if (!isIllegalMove && data.tiles [gameTileId].owner != (data.players [currIndex].playerNumber)) {
				isIllegalMove = true;
				cause = "attemptToPlayOpponentsTile";
			}
			//Special bonus legality, no AI for units flying or swimming at this point so no default error message,
			//server will throw its own errors if needed
			if (!isIllegalMove
			    && targetHex.special == "mountain"
			    && data.tiles [gameTileId].special != "flying") {
				isIllegalMove = true;
				cause = "attemptToPlayToMountain";
			} else if (!isIllegalMove
			           & targetHex.special == "water"
			           && data.tiles [gameTileId].special != "flying"
			           && data.tiles [gameTileId].special != "swimming") {
				isIllegalMove = true;
				cause = "attemptToPlayToWater";
			}
		}
		return new validityReturn { isIllegalMove = isIllegalMove, cause = cause };
	}

	private void addBonusToTile (MatchUnit tile)
	{
		tile.power.ne += 1;
		tile.power.s += 1;
		tile.power.se += 1;
		tile.power.sw += 1;
		tile.power.nw += 1;
		tile.power.n += 1;
		// The total is recomputed from the six sides, so it always equals their sum after a bonus.
		tile.totalPower = tile.power.ne + tile.power.s + tile.power.se + tile.power.sw + tile.power.nw + tile.power.n;
	}

	private void decreaseMinusFromTile (MatchUnit tile)
	{
		// The cast to int comes before subtracting, so a side of 0 cannot wrap around as a uint.
		// Each side is kept at least 1: 3 becomes 2, and 1 stays 1.
		tile.power.ne = (uint)Mathf.Max (1, (int)tile.power.ne - 1);
		tile.power.s = (uint)Mathf.Max (1, (int)tile.power.s - 1);
		tile.power.se = (uint)Mathf.Max (1, (int)tile.power.se - 1);
		tile.power.sw = (uint)Mathf.Max (1, (int)tile.power.sw - 1);
		tile.power.nw = (uint)Mathf.Max (1, (int)tile.power.nw - 1);
		tile.power.n = (uint)Mathf.Max (1, (int)tile.power.n - 1);
		tile.totalPower = tile.power.ne + tile.power.s + tile.power.se + tile.power.sw + tile.power.nw + tile.power.n;
	}

	/// <summary>
	/// Terrain changes a tile once, when it is placed. Hill, forest and plains work on the unit
	/// type, desert, swamp and ruins on its special, and a fort helps every unit.
	/// </summary>
	private void handleSpecialBonuses (BoardHex targetHex, MatchUnit tile)
	{
		//Special Bonus
		if (targetHex.special == "hill") {	//Hill
			if (tile.type == "ranged") {
				addBonusToTile (tile);
			} else if (tile.type == "cavalry") {
				decreaseMinusFromTile (tile);
			}
		} else if (targetHex.special == "forest") {	//Forest
			if (tile.type == "infantry") {
				addBonusToTile (tile);
			} else if (tile.type == "ranged") {
				decreaseMinusFromTile (tile);
			}
		} else if (targetHex.special == "plains") {	//Plains
			if (tile.type == "cavalry") {
				addBonusToTile (tile);
			} else if (tile.type == "infantry") {
				decreaseMinusFromTile (tile);
			}
		} else if (targetHex.special == "fort") {	//Fort
			addBonusToTile (tile);
		} else if (targetHex.special == "desert") {	//Desert
			if (tile.special == "flying") {	//units with this bonus are unlikely to appear
				addBonusToTile (tile);
			} else if (tile.special == "swimming") {
				decreaseMinusFromTile (tile);
			}
		} else if (targetHex.special == "swamp") {	//Swamp
			if (tile.special == "swimming") {
				addBonusToTile (tile);
			} else if (tile.special == null) {
				decreaseMinusFromTile (tile);
			}
		} else if (targetHex.special == "ruins") {	///Ruins
			if (tile.special == null) {
				addBonusToTile (tile);
			} else if (tile.special == "flying") {
				decreaseMinusFromTile (tile);
			}
		}
	}

	/// <summary>
	/// A higher power flips the defender. On a tie the type decides in a cycle: infantry beats
	/// cavalry, cavalry beats ranged, and ranged beats infantry. Any other tie does not flip.
	/// </summary>
	private bool isFlippedHex (string attackerGTId, string defenderGTId, int attackerPower, int defenderPower, string attackerType, string defenderType)
	{
		//Calculate the result of combat when attacker is moved to the defender
		bool flipped = false;

		//Normal flip, value greater
		if (attackerPower > defenderPower) {
			flipped = true;
		} else if (attackerPower == defenderPower) {
			if ((attackerType == "infantry" && defenderType == "cavalry")
			    || attackerType == "cavalry" && defenderType == "ranged"
			    || attackerType == "ranged" && defenderType == "infantry") {
				flipped = true;
			}
		}
		return flipped;
	}

	/// <summary>
	/// Only enemy tiles already on the board count. A direction with no enemy tile stays null. The
	/// offsets are the six cube-coordinate neighbours, for example sw is y-1 and z+1.
	/// </summary>
	private Dictionary<string, string> getNeighboringEnemyTileIds (MatchUnit targetTile)
	{
		Dictionary<string, string> neighbors = new Dictionary<string, string> ();
		neighbors ["sw"] = null;
		neighbors ["ne"] = null;
		neighbors ["se"] = null;
		neighbors ["nw"] = null;
		neighbors ["n"] = null;
		neighbors ["s"] = null;

		foreach (KeyValuePair<string, MatchUnit> pair in demoGameData.tiles) {
			if (pair.Value.status == "board" && pair.Value.owner != targetTile.owner) {
				MatchUnit tile = pair.Value;

				//Inefficient way but TM, requires less effort on the ENGINE side.
				if (tile.location.y == targetTile.location.y - 1 && tile.location.z == targetTile.location.z + 1) {
					neighbors ["sw"] = tile.tileId;
				} else if (tile.location.y == targetTile.location.y + 1 && tile.location.z == targetTile.location.z - 1) {
					neighbors ["ne"] = tile.tileId;
				} else if (tile.location.x == targetTile.location.x + 1 && tile.location.z == targetTile.location.z - 1) {
					neighbors ["se"] = tile.tileId;
				} else if (tile.location.x == targetTile.location.x - 1 && tile.location.z == targetTile.location.z + 1) {
					neighbors ["nw"] = tile.tileId;
				} else if (tile.location.x == targetTile.location.x - 1 && tile.location.y == targetTile.location.y + 1) {
					neighbors ["n"] = tile.tileId;
				} else if (tile.location.x == targetTile.location.x + 1 && tile.location.y == targetTile.location.y - 1) {
					neighbors ["s"] = tile.tileId;
				}
			}
		}
		return neighbors;
	}

	/// <summary>
	/// Any value other than 1 maps to 1.
	/// </summary>
	private int getOtherPlayerNumber (int playerNumber)
	{
		if (playerNumber == 1)
			return 2;
		return 1;
	}

	private void claimWonTiles (string targetGTId, MatchUnit targetTile)
	{
		GameData data = demoGameData;
		Dictionary<string, string> neighboringTiles = getNeighboringEnemyTileIds (targetTile);
		// Each attacking side is compared with the side of the neighbour that faces it: sw against
		// ne, n against s, and so on.
		if (neighboringTiles ["sw"] != null
		    && isFlippedHex (targetGTId
		        , neighboringTiles ["sw"]
		        , (int)targetTile.power.sw
		        , (int)data.tiles [neighboringTiles ["sw"]].power.ne
		        , targetTile.type
		        , data.tiles [neighboringTiles ["sw"]].type
		    )) {
			//Clock tile was won, has to be enemy tile, so just switch player
			data.tiles [neighboringTiles ["sw"]].owner = (uint)getOtherPlayerNumber ((int)data.tiles [neighboringTiles ["sw"]].owner);
		}
		if (neighboringTiles ["ne"] != null
		    && isFlippedHex (targetGTId
		        , neighboringTiles ["ne"]
		        , (int)targetTile.power.ne
		        , (int)data.tiles [neighboringTiles ["ne"]].power.sw
		        , targetTile.type
		        , data.tiles [neighboringTiles ["ne"]].type
		    )) {
			//Clock tile was won, has to be enemy tile, so just switch player
			data.tiles [neighboringTiles ["ne"]].owner = (uint)getOtherPlayerNumber ((int)data.tiles [neighboringTiles ["ne"]].owner);
		}
		if (neighboringTiles ["se"] != null
		    && isFlippedHex (targetGTId
		        , neighboringTiles ["se"]
		        , (int)targetTile.power.se
		        , (int)data.tiles [neighboringTiles ["se"]].power.nw
		        , targetTile.type
		        , data.tiles [neighboringTiles ["se"]].type
		    )) {
			//Clock tile was won, has to be enemy tile, so just switch player
			data.tiles [neighboringTiles ["se"]].owner = (uint)getOtherPlayerNumber ((int)data.tiles [neighboringTiles ["se"]].owner);
		}
		if (neighboringTiles ["nw"] != null
		    && isFlippedHex (targetGTId
		        , neighboringTiles ["nw"]
		        , (int)targetTile.power.nw
		        , (int)data.tiles [neighboringTiles ["nw"]].power.se
		        , targetTile.type
		        , data.tiles [neighboringTiles ["nw"]].type
		    )) {
			//Clock tile was won, has to be enemy tile, so just switch player
			data.tiles [neighboringTiles ["nw"]].owner = (uint)getOtherPlayerNumber ((int)data.tiles [neighboringTiles ["nw"]].owner);
		}
		if (neighboringTiles ["n"] != null
		    && isFlippedHex (targetGTId
		        , neighboringTiles ["n"]
		        , (int)targetTile.power.n
		        , (int)data.tiles [neighboringTiles ["n"]].power.s
		        , targetTile.type
		        , data.tiles [neighboringTiles ["n"]].type
		    )) {
			//Clock tile was won, has to be enemy tile, so just switch player
			data.tiles [neighboringTiles ["n"]].owner = (uint)getOtherPlayerNumber ((int)data.tiles [neighboringTiles ["n"]].owner);
		}
		if (neighboringTiles ["s"] != null
		    && isFlippedHex (targetGTId
		        , neighboringTiles ["s"]
		        , (int)targetTile.power.s
		        , (int)data.tiles [neighboringTiles ["s"]].power.n
		        , targetTile.type
		        , data.tiles [neighboringTiles ["s"]].type
		    )) {
			//Clock tile was won, has to be enemy tile, so just switch player
			data.tiles [neighboringTiles ["s"]].owner = (uint)getOtherPlayerNumber ((int)data.tiles [neighboringTiles ["s"]].owner);
		}
	}

	public void turnAutoplayOn (int playerIndex)
	{
		demoGameData.players [playerIndex].autoplay = "enabled";
		// On this player's turn the wait already running is cancelled first, so only one autoplay
		// coroutine is ever tracked; the other player's wait goes on. A new one starts only when it
		// is this player's turn.
		ServerMessageAutoplayEnabled.createMessage ("{'command': 'autoplayEnabled'}");
		//There's an ongoing coroutine to wait 4 seconds before playing, if it's the player's turn then play right away
		if (autoplayWait != null && demoGameData.activePlayer == demoGameData.players [playerIndex].playerNumber) {
			Debug.Log ("turnAutoplayOff stopcoroutine");
			StopCoroutine (autoplayWait);
			autoplayWait = null;
		}
		if (demoGameData.activePlayer == demoGameData.players [playerIndex].playerNumber) {
			autoplayWait = StartCoroutine (autoPlayUnit ());
		}
	}

	public void turnAutoplayOff (int playerIndex)
	{
		demoGameData.players [playerIndex].autoplay = "disabled";
		ServerMessageAutoplayDisabled.createMessage ("{'command': 'autoplayDisabled'}");

		//There's an ongoing coroutine to wait 4 seconds before playing, stop it to wait for player's move again
		if (autoplayWait != null && demoGameData.activePlayer == demoGameData.players [playerIndex].playerNumber) {
			Debug.Log ("turnAutoplayOff stopcoroutine");
			StopCoroutine (autoplayWait);
			autoplayWait = null;
		}
	}


	/// <summary>
	/// The steps run in this order. Terrain is applied before placing, so a flip uses the changed
	/// powers. A refill is drawn before combat, and the turn passes before scoring. The
	/// turnAutoplayOn argument is not read.
	/// </summary>
	private void doPlayTile (int playerIndex, string gameTileId, string boardHexId, bool turnAutoplayOn)
	{
		//Valid move, make the move

		GameData data = demoGameData;

		//Handle bonus/penalties
		//"mountain|water|forest|hill|plains|fort|desert|swamp|ruins"
		BoardHex targetHex = data.board [boardHexId];
		MatchUnit targetTile = data.tiles [gameTileId];

		//Player active, activePlayer is 1 or 2, so not zero indexed
		int currIndex = playerIndex;
		int otherIndex = 0;

		if (currIndex == 0)
			otherIndex = 1;

		uint playerNumber = data.players [currIndex].playerNumber;

		//Element bonuses, movement bonuses
		handleSpecialBonuses (targetHex, targetTile);

		//Play unit
		targetHex.tile = gameTileId;
		targetTile.status = "board";
		targetTile.location = targetHex;

		//HandSize changes
		data.players [currIndex].handSize -= 1;
		//If the player has a tile in waiting ON_DECK then it's moved to ON_HAND and handSize can stay the same
		foreach (KeyValuePair<string, MatchUnit> pair in data.tiles) {
			if (pair.Value.owner == playerNumber && pair.Value.status == "deck") {
				pair.Value.status = "hand";
				data.players [currIndex].handSize += 1;
				break;
			}
		}

		//Combat: C hex
		claimWonTiles (gameTileId, targetTile);

		//Turn change
		data.activePlayer = (uint)getOtherPlayerNumber ((int)data.activePlayer);

		//Number of tiles per player
		data.players [0].score = 0;
		data.players [1].score = 0;
		data.players [startingPlayer - 1].score += 1;
		bool moreTilesOnHand = false;
		foreach (KeyValuePair<string, MatchUnit> pair in data.tiles) {
			if (pair.Value.owner == data.players [currIndex].playerNumber) {
				data.players [currIndex].score += 1;
			} else {
				data.players [otherIndex].score += 1;
			}

			if (pair.Value.status == "hand") {
				moreTilesOnHand = true;
			}
		}

		//Game ended, either no more tiles or no more empty hexes
		bool isGameEnded = false;
		// && binds tighter than ||, so the game ends if no tile is left in any hand, or if both
		// hand sizes are 0 or less.
		if (!moreTilesOnHand
		    || data.players [currIndex].handSize <= 0
		    && data.players [otherIndex].handSize <= 0) {
			isGameEnded = true;
			data.gameStatus = "gameEnded";
		}

		if (!isGameEnded) {
			// The game goes on only while an empty hex exists that is neither water nor mountain.
			// A board of only blocked or filled hexes ends it.
			foreach (KeyValuePair<string, BoardHex> pair in data.board) {
				if (pair.Value.tile == null
				    && pair.Value.special != "water"
				    && pair.Value.special != "mountain") {// An empty hex that is not blocking is left
					data.gameStatus = "gameStarted";
					break;
				}
				data.gameStatus = "gameEnded"; // No more empty hexes
			}
		}
	}

	private void LocalPlayUnit (int playerIndex, string gameTileId, string boardHexId)
	{
		validityReturn validity = checkMoveValidity (playerIndex, gameTileId, boardHexId);
		if (validity.isIllegalMove) {
			string msg = "{'command':'illegalMove', 'cause':'" + validity.cause + "'}";
			ServerMessageIllegalMove.createMessage (msg);
			return;
		}

		//Move is valid, perform it
		doPlayTile (playerIndex, gameTileId, boardHexId, false);

		ServerMessageGameData.createMessage (new ServerMessageGameData { game = CloneGameData (demoGameData) });
		Debug.Log ("LocalPlayUnit msg sent");
		//If the next player is autoplay on then play
		if (demoGameData.players [demoGameData.activePlayer - 1].autoplay == null
		    || demoGameData.players [demoGameData.activePlayer - 1].autoplay == "enabled") {
			autoplayWait = StartCoroutine (autoPlayUnit ());
		}
	}

	public IEnumerator autoPlayUnit ()
	{
		//Minimum wait 4 sec
		yield return new WaitForSeconds (4.0f);
		// The move is chosen after the wait. Autoplay is checked again because it may have been
		// turned off while waiting.
		AiMove move = AI.createAiMove ("master", demoGameData);
		Debug.Log ("autoPlayUnit wait done");
		if (demoGameData.players [demoGameData.activePlayer - 1].autoplay == null
		    || demoGameData.players [demoGameData.activePlayer - 1].autoplay == "enabled") {
			Debug.Log ("autoPlayUnit make move");
			LocalPlayUnit ((int)demoGameData.activePlayer - 1, move.tileId, move.boardHexId);
		}
	}

	public void playUnit (string unitId, string boardHexId)
	{
		StartCoroutine (lazyPlayUnit (unitId, boardHexId));
	}

	private IEnumerator lazyPlayUnit (string unitId, string boardHexId)
	{
		Debug.Log ("Local match - PlayUnit " + unitId + " -> " + boardHexId);
		//Minor lead time
		yield return new WaitForSeconds (0.1f);

		LocalPlayUnit ((int)demoGameData.myPlayerNumber - 1, unitId, boardHexId);
	}

	public void enableAutoplay ()
	{
		turnAutoplayOn ((int)demoGameData.myPlayerNumber - 1);
	}

	public void disableAutoplay ()
	{
		turnAutoplayOff ((int)demoGameData.myPlayerNumber - 1);
	}

	public void forfeit ()
	{
		if (autoplayWait != null) {
			StopCoroutine (autoplayWait);
			autoplayWait = null;
		}
		demoGameData.players [demoGameData.myPlayerNumber - 1].score = 0;
		// A forfeit ignores the real tile count. It sets fixed scores of 0 and 13, and any pending
		// autoplay is stopped.
		demoGameData.players [getOtherPlayerNumber ((int)demoGameData.myPlayerNumber) - 1].score = 13;
		demoGameData.gameStatus = "gameForfeited";
		ServerMessageGameData.createMessage (new ServerMessageGameData { game = CloneGameData (demoGameData) });
	}
}
