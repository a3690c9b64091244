/*
 * Keeps the player's unit collection and deck, keeps them in step with the server, and previews
 * unit training. A DeckEditorModel is loaded from offline storage in Awake. It holds allUnits (id
 * to tile), the deck and collection id lists, and a filteredCollection. Server messages subscribed
 * in Start replace these lists, and changes run SortCollection, ApplyFilters and the change events
 * through handleTilesChanged. Sorting is lazy: setters only set collectionUnsorted, and the sort
 * runs on the next tile change, filter change or forceSortCollection. GetSacrificeInfo simulates
 * training on a cloned tile, and trainUnit sends it; the server's reply removes sacrificed units
 * and stores the trained one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Start reads Engine.Instance.connection, so connection is null and server calls cannot go out
/// until Start has run.
/// </summary>
public class DeckEditorController:MonoBehaviour {

	private DeckEditorModel mDeckModel;
	/// <summary>
	/// Filters run in the order they were added, and each one narrows the filteredCollection left
	/// by the ones before it.
	/// </summary>
	private List<DeckFilterBase> mFilters = new List<DeckFilterBase>();
	private ConnectionManager connection;

	private bool inventoryRetrieved = false;
	/// <summary>
	/// Dirty flag, true when collection order may not match the current method, order or sacrifice
	/// unit. FilterChanged sorts only when it is set, while handleTilesChanged sorts regardless.
	/// </summary>
	private bool collectionUnsorted = true;

    /// <summary>
    /// A random ranking of the six directions with values 1 to 6, built in Start; lower values win
    /// ties in getStrongestDirection.
    /// </summary>
    private UnitPowers directionPriority;

	public delegate void OnTilesChanged();
	public delegate void OnFilteredTilesChanged();
	public delegate void OnTrainSuccess();
	public delegate void OnTrainFail();
	public event OnTilesChanged onTilesChanged;
	public event OnFilteredTilesChanged onFilteredTilesChanged;
	public event OnTrainSuccess onTrainSuccess;
	public event OnTrainFail onTrainFail;

	/// <summary>
	/// Assigning this field directly skips setSacrificeUnit, so collectionUnsorted is not set and
	/// the next FilterChanged may keep the old order.
	/// </summary>
	public UnitTile mSacrificeUnit = null;
	public UnitTile sacrificeUnit {
		get {return mSacrificeUnit;}
		set {setSacrificeUnit(value);}
	}

	/// <summary>
	/// Setting an id looks the tile up in allUnits; an empty or unknown id gives null and so clears
	/// the sacrifice unit.
	/// </summary>
	public string sacrificeUnitId {
		get {
			if(mSacrificeUnit!=null){
				return mSacrificeUnit.tileId;
			}
			return null;
		}
		set{setSacrificeUnit(value);}
	}

	private SortingMethod mSortingMethod;
	public enum SortingMethod{strength, level, rarity};
	
	public enum Order{ASC, DESC}
	private Order mSortingOrder;

	public Order sortingOrder{
		get {return mSortingOrder;}
		set {setSortingOrder(value);}
	}

	/// <summary>
	/// Awake runs before Start subscribes to inventory messages, so the locally saved deck is in
	/// place before the first inventory is compared against it.
	/// </summary>
	public void Awake(){
		mDeckModel = OfflineDataController.loadCollection();
		if(mDeckModel==null){
			//No local data, create blank for first time
			mDeckModel = new DeckEditorModel();
		}
	}
	
	private void Start(){
		connection = Engine.Instance.connection;
		mSortingMethod = SortingMethod.strength;

		// ChangeOk and ChangeFailed both go to an onDeckChanged overload that adopts the deck the
		// server sends back.
		ServerMessageInventoryTiles.onMessage += onInventory;
		ServerMessageInventoryTilesChangeOk.onMessage += onDeckChanged;
		ServerMessageUnitTrainFailed.onMessage += trainFail;
		ServerMessageUnitTrained.onMessage += trainSuccess;
        ServerMessageInventoryTilesChangeFailed.onMessage += onDeckChanged;

        randomizeDirectionPriority();
    }
	
	/// <summary>
	/// Returns every known unit keyed by id, not only the deck's units, and logs each entry.
	/// </summary>
	public Dictionary<string,UnitTile> getDeck(){
		if (mDeckModel.deck != null)
		{
			foreach(var i in mDeckModel.allUnits)
			{
				print("<color=yellow>[DEBUG] "+ i.Key + " " + i.Value +"</color>");
			}
			return mDeckModel.allUnits;
		}
		
		if (mDeckModel == null)
			mDeckModel = new DeckEditorModel();
		
		
		foreach(var i in mDeckModel.allUnits)
		{
			print("<color=red>[DEBUG] "+ i.Key + " " + i.Value +"</color>");
		}
		
		return mDeckModel.allUnits;
	}

	public void manuallySetupDeck(){
	}

	/// <summary>
	/// Order matters, so the same ids in a different order count as changed: [a,b] against [b,a]
	/// gives true. Lengths are compared first so the index loop cannot run past the end of curDeck.
	/// </summary>
	private bool isDeckChanged(List<string> curDeck, string[] newDeck){
		if (curDeck.Count != newDeck.Length)
		{
			return true;
		}
		bool changed = false;
		for (int i = 0; i < newDeck.Length; i++) {
			if(curDeck[i]!=newDeck[i]){
				changed = true;
			}
		}
		return changed;
	}

	/// <summary>
	/// Replaces the whole known unit map with the server's, then picks which deck to keep and saves
	/// the result locally.
	/// </summary>
	private void onInventory(ServerMessageInventoryTiles inventory){
		Debug.Log ("Inventory fetched");
		inventoryRetrieved = true;
		mDeckModel.allUnits = inventory.collection;
		// Local deck edits made offline take priority. They are pushed to the server instead of
		// being replaced. An empty local deck (no local data yet) holds no edits: the server's
		// deck is taken.
		if(mDeckModel.deck.Count > 0 && isDeckChanged(mDeckModel.deck,inventory.deck)){
			connection.updateDeck(mDeckModel.deck.ToArray());
			SetDeck(mDeckModel.deck);
		} else {
			SetDeck(inventory.deck);
		}
		OfflineDataController.saveCollection(mDeckModel);
	}

	private void onDeckChanged(ServerMessageInventoryTilesChangeFailed newDeck) {
		if (newDeck.deck != null) {
			SetDeck(newDeck.deck);
			OfflineDataController.saveCollection (mDeckModel);
		}
	}

	/// <summary>
	/// A reply without a deck leaves both the current deck and the saved data as they are.
	/// </summary>
	private void onDeckChanged(ServerMessageInventoryTilesChangeOk newDeck) {
		if (newDeck.deck != null) {
			SetDeck(newDeck.deck);
			OfflineDataController.saveCollection (mDeckModel);
		}
	}

	public void requestInventory(){
		connection.requestInventory();
	}

	/// <summary>
	/// All tiles are added before a single handleTilesChanged, so listeners are notified once per
	/// batch.
	/// </summary>
	public void AddTile(IList<UnitTile> tiles){
		int count = tiles.Count;
		for (int i = 0; i < count; i++) {
			_AddTile(tiles[i]);
		}
		handleTilesChanged();
	}
	
	public void AddTile(UnitTile[] tiles){
		int count = tiles.Length;
		for (int i = 0; i < count; i++) {
			_AddTile(tiles[i]);
		}
		handleTilesChanged();
	}

	public void AddTile(UnitTile tile){
		_AddTile(tile);
		handleTilesChanged();
	}
	
	/// <summary>
	/// An id already known has its tile replaced but is still appended to collection, so adding the
	/// same tile twice lists it twice. Callers must follow with handleTilesChanged.
	/// </summary>
	private void _AddTile(UnitTile tile){
		mDeckModel.allUnits[tile.tileId] = tile;
		mDeckModel.collection.Add(tile.tileId);
		collectionUnsorted = true;
	}

	/// <summary>
	/// Rebuilds collection as every id in allUnits that is not in the deck, so each known unit sits
	/// in the deck or the collection, not both. Ids in deckIds are kept even when allUnits has no
	/// entry for them.
	/// </summary>
	public void SetDeck(string[] deckIds){
		mDeckModel.deck.Clear();
		mDeckModel.collection.Clear();
		mDeckModel.deck.AddRange(deckIds);
		Dictionary<string,UnitTile>.KeyCollection allkeys = mDeckModel.allUnits.Keys;
		foreach(string key in allkeys){
			if(!mDeckModel.deck.Contains(key)){
				mDeckModel.collection.Add(key);
			}
		}
		collectionUnsorted = true;
		handleTilesChanged();
	}
	/// <summary>
	/// True if any deck unit has rarity 4 and the same name as the unit with the given id; the
	/// given unit's own rarity is not checked. Every deck id and the given id must resolve in
	/// allUnits, because GetTileById's result is dereferenced.
	/// </summary>
	public bool epicInDeck(string id)
	{
		
		for (int i = 0 ; i < mDeckModel.deck.Count; i++)
		{
			print("DEBUG_LOG_RARITY : " + GetTileById(mDeckModel.deck[i]).rarity + " the fucking id : " + GetTileById(mDeckModel.deck[i]).name + " vs " +  GetTileById(id).name );
			
			
			if (GetTileById(mDeckModel.deck[i]).rarity == (uint)4 && GetTileById(mDeckModel.deck[i]).name == GetTileById(id).name)
			{
				print("DEBUG_LOG_THERE WAS ONE");
				
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Copies the ids into an array and delegates to the array overload, which does the rebuild and
	/// raises the events.
	/// </summary>
	public void SetDeck(IList<string> deckIds){
		string[] deckIdArray = new string[deckIds.Count];
		for (int i = 0; i < deckIdArray.Length; i++) {
			deckIdArray[i]=deckIds[i];
		}
		SetDeck(deckIdArray);
	}

	public int deckUnitCount{
		get {
			return mDeckModel.deck.Count;
		}
	}

	public int collectionUnitCount{
		get {
			return mDeckModel.collection.Count;
		}
	}

	public int filteredCollectionUnitCount{
		get {
			return mDeckModel.filteredCollection.Count;
		}
	}
	
	/// <summary>
	/// An out-of-range index returns string.Empty instead of throwing, and GetTileById turns that
	/// into null.
	/// </summary>
	public string DeckIdByIndex(int index){
		if(index>=0 && index<mDeckModel.deck.Count){
			return mDeckModel.deck[index];
		}
		return string.Empty;
	}
	
	public string CollectionIdByIndex(int index){
		if(index>=0 && index<mDeckModel.collection.Count){
			return mDeckModel.collection[index];
		}
		return string.Empty;
	}
	
	public string FilteredCollectionIdByIndex(int index){
		if(index>=0 && index<mDeckModel.filteredCollection.Count){
			return mDeckModel.filteredCollection[index];
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Null ids, empty ids and unknown ids all give null.
	/// </summary>
	public UnitTile GetTileById(string tileId){
		if(string.IsNullOrEmpty(tileId)){
			return null;
		}
		UnitTile tile = null;
		mDeckModel.allUnits.TryGetValue(tileId, out tile);
		return tile;
	}
	
	/// <summary>
	/// Returns false for empty ids, for a refused swap, and when either id is in neither list. The
	/// two ids are exchanged in place: a deck-to-deck swap reorders the deck, a
	/// collection-to-collection swap reorders the collection, and a cross-list swap moves each id
	/// into the other's slot. Only the filtered view is refreshed; no change events fire, and the
	/// collection is marked unsorted rather than sorted.
	/// </summary>
	public bool SwapEditorTile(string tileA, string tileB){
		if (string.IsNullOrEmpty (tileA) || string.IsNullOrEmpty (tileB))
		{
			return false;
		}

		// Refuses a swap that would bring a second top-rarity unit of the same name into the deck.
		// Swaps inside the deck are allowed through. The check reads tileA as the collection unit,
		// so a deck unit dropped onto a collection unit is checked the same way round.
		if(mDeckModel.deck.Contains(tileA) && !mDeckModel.deck.Contains(tileB)){
			string deckTile = tileA;
			tileA = tileB;
			tileB = deckTile;
		}
		// After the exchange above, tileA is the incoming unit. Example: the deck holds an epic X
		// and tileA is another X from the collection dropped on deck unit Y. epicInDeck is true,
		// the names differ and tileB is in the deck, so the dialog shows. If the same X is dropped
		// on the deck's X instead, the names match and the swap goes ahead.
		if(epicInDeck (tileA) && GetTileById(tileA).name != GetTileById(tileB).name && mDeckModel.deck.Contains (tileB)){
			if(!mDeckModel.deck.Contains(tileA) || !mDeckModel.deck.Contains(tileB))
			{
				DialogWarningDetails details = new DialogWarningDetails();
				details.title = string.Empty;
				details.content = "Your deck may contain only one Unique Epic unit";
				
				DialogButtonDetails buttonYes = new DialogButtonDetails();
				buttonYes.buttonTitle = Localization.getLocalization("btn_ok");
				buttonYes.action = delegate() {
					print("Pressed Yes!");};
				details.buttonYes = buttonYes;
				
				DialogSystem.instance.createDialog(details);

				return false;
			}
		}

		bool success = false;
		IList<string> deckA;
		IList<string> deckB;
		int indexA = 0;
		int indexB = 0;
		// The list is chosen from deck membership, so any id not in the deck is looked for in
		// collection. IndexOf returns -1 when the id is in neither list.
		if(mDeckModel.deck.Contains(tileA)){
			deckA = mDeckModel.deck;
		} else {
			deckA = mDeckModel.collection;
		}
		if(mDeckModel.deck.Contains(tileB)){
			deckB = mDeckModel.deck;
		} else {
			deckB = mDeckModel.collection;
		}
		indexA = deckA.IndexOf(tileA);
		indexB = deckB.IndexOf(tileB);
		if(indexA>=0 && indexB>=0){
			deckA[indexA] = tileB;
			deckB[indexB] = tileA;
			ApplyFilters();
			success = true;
			collectionUnsorted = true;
		}
		return success;
	}

	/// <summary>
	/// Subscribing here means any later change to the filter's index or enable flag re-runs
	/// FilterChanged.
	/// </summary>
	public void AddFilter(DeckFilterBase filter){
		if(filter!=null){
			mFilters.Add(filter);
			filter.onFilterChanged += FilterChanged;
		}
	}

	public void RemoveFilter(DeckFilterBase filter){
		if(filter!=null){
			filter.onFilterChanged -= FilterChanged;
			mFilters.Remove(filter);
		}
	}

	/// <summary>
	/// filteredCollection is rebuilt from the full collection each time, so a filter's effect never
	/// outlives its removal or change. Copying after sorting keeps the sorted order.
	/// </summary>
	private void ApplyFilters(){
		mDeckModel.filteredCollection.Clear();
		mDeckModel.filteredCollection.AddRange(mDeckModel.collection);
		foreach(DeckFilterBase filter in mFilters){
			if(filter!=null){
				filter.Filter(mDeckModel.filteredCollection, mDeckModel.allUnits);
			}
		}
	}

	private int getOrderMultiplier(Order order){
		if(order==Order.ASC){
			return 1;
		}
		return -1;
	}

	private int sortByStr(string a, string b){
		UnitTile aTile = GetTileById(a);
		UnitTile bTile = GetTileById(b);
		return sortByStr(aTile,bTile);
	}

	/// <summary>
	/// In ASC mode the stronger tile sorts first: strengths 5 (a) and 8 (b) give 3, so a goes after
	/// b. Equal strengths fall back to name, and DESC flips both. GetTileById results are used
	/// directly, so every sorted id must be in allUnits.
	/// </summary>
	private int sortByStr(UnitTile tileA, UnitTile tileB){
		if(tileA.strength==tileB.strength){
			return tileA.name.CompareTo(tileB.name) * getOrderMultiplier(mSortingOrder);
		}
		return (int)(tileB.strength - tileA.strength) * getOrderMultiplier(mSortingOrder);
	}
	
	private int sortByLevel(string a, string b){
		UnitTile aTile = GetTileById(a);
		UnitTile bTile = GetTileById(b);
		return sortByLevel(aTile,bTile);
	}

	/// <summary>
	/// Ties on level fall back to the strength comparison, which applies the sorting order again.
	/// </summary>
	private int sortByLevel(UnitTile tileA, UnitTile tileB){
		if(tileA.level==tileB.level){
			return sortByStr(tileA,tileB);
		}
		return (int)(tileB.level - tileA.level) * getOrderMultiplier(mSortingOrder);
	}
	
	private int sortByRarity(string a, string b){
		UnitTile aTile = GetTileById(a);
		UnitTile bTile = GetTileById(b);
		return sortByRarity(aTile,bTile);
	}

	private int sortByRarity(UnitTile tileA, UnitTile tileB){
		if(tileA.rarity==tileB.rarity){
			return sortByStr(tileA,tileB);
		}
		return (int)(tileB.rarity - tileA.rarity) * getOrderMultiplier(mSortingOrder);
	}

	/// <summary>
	/// Moves tiles that share the sacrifice unit's name ahead of all others, whatever the sorting
	/// order. A result of 0 means both or neither match, and the caller falls back to the normal
	/// comparison. mSacrificeUnit must be set; SortCollection only takes this branch when it is.
	/// </summary>
	private int sacrificeSort(UnitTile tileA, UnitTile tileB){
		UnitTile sacTile = mSacrificeUnit;
		bool eqA = tileA.name == sacTile.name;
		bool eqB = tileB.name == sacTile.name;
		if(!eqA && !eqB){
			return 0;
		}
		if(eqA && eqB){
			return 0;
		}
		if(eqA){
			return -1;
		}
		return 1;
	}
	
	private int sacSortByStr(string a, string b){
		UnitTile aTile = GetTileById(a);
		UnitTile bTile = GetTileById(b);
		int x = sacrificeSort(aTile,bTile);
		if(x==0){
			return sortByStr(aTile,bTile);
		}
		return x;
	}
	
	private int sacSortByLevel(string a, string b){
		UnitTile aTile = GetTileById(a);
		UnitTile bTile = GetTileById(b);
		int x = sacrificeSort(aTile,bTile);
		if(x==0){
			return sortByLevel(aTile,bTile);
		}
		return x;
	}
	
	private int sacSortByRarity(string a, string b){
		UnitTile aTile = GetTileById(a);
		UnitTile bTile = GetTileById(b);
		int x = sacrificeSort(aTile,bTile);
		if(x==0){
			return sortByRarity(aTile,bTile);
		}
		return x;
	}

	/// <summary>
	/// Only marks the collection dirty; the new order shows after the next FilterChanged, tile
	/// change or forceSortCollection.
	/// </summary>
	public void setSortingOrder(Order order){
		if(mSortingOrder!=order){
			mSortingOrder = order;
			collectionUnsorted = true;
		}
	}
	
	public void setSortingMethod(SortingMethod method){
		if(mSortingMethod!=method){
			mSortingMethod = method;
			collectionUnsorted = true;
		}
	}
	
	public void setSacrificeUnit(string tileId){
		setSacrificeUnit (GetTileById (tileId));
	}

	/// <summary>
	/// null clears the sacrifice unit, which returns SortCollection to the plain comparers.
	/// </summary>
	public void setSacrificeUnit(UnitTile unit){
		mSacrificeUnit = unit;
		collectionUnsorted = true;
	}
	
	public void forceSortCollection(){
		SortCollection();
	}

	/// <summary>
	/// Only collection is sorted; the deck keeps the order it was given or swapped into.
	/// filteredCollection is not touched here, so callers run ApplyFilters afterwards.
	/// </summary>
	private void SortCollection(){
		if(mSacrificeUnit==null){
			switch (mSortingMethod){
			case SortingMethod.strength:
				mDeckModel.collection.Sort(sortByStr);
				break;
			case SortingMethod.level:
				mDeckModel.collection.Sort(sortByLevel);
				break;
			case SortingMethod.rarity:
				mDeckModel.collection.Sort(sortByRarity);
				break;
			default:
				mDeckModel.collection.Sort(sortByStr);
				break;
			}
		} else {
			switch (mSortingMethod){
			case SortingMethod.strength:
				mDeckModel.collection.Sort (sacSortByStr);
				break;
			case SortingMethod.level:
				mDeckModel.collection.Sort (sacSortByLevel);
				break;
			case SortingMethod.rarity:
				mDeckModel.collection.Sort (sacSortByRarity);
				break;
			default:
				mDeckModel.collection.Sort (sacSortByStr);
				break;
			}
		}
		collectionUnsorted = false;
	}

	private TrainingInfo getTrainInfo(){
		return connection.config.trainInfo;
	}

	/// <summary>
	/// Runs an upgrade filter for the tile over a copy of collection and returns true if any
	/// collection unit passes. Deck units are not considered, and the real lists are not changed.
	/// </summary>
	public bool canBeTrained(string tileId){
		UnitTile trainable = GetTileById(tileId);
		DeckFilterUpgrade upgradeFilter = new DeckFilterUpgrade (trainable);
		List<string> sacList = new List<string> ();
		sacList.AddRange (mDeckModel.collection);
		upgradeFilter.Filter (sacList, mDeckModel.allUnits);
		return sacList.Count>0;
	}


    /// <summary>
    /// Draws a random permutation. For i from 5 down to 0 it picks one of the i+1 remaining
    /// directions, gives it priority i+1, and closes the gap by shifting the later entries left.
    /// Each direction ends with a distinct value from 1 to 6.
    /// </summary>
    public void randomizeDirectionPriority()
    {
        string[] directions = { "sw", "s", "se", "nw", "n", "ne" };
        directionPriority = new UnitPowers();
        for (int i = directions.Length - 1; i >= 0; i--)
        {
            Debug.Log(directions);
            int index = UnityEngine.Random.Range(0, i+1);
            string dir = directions[index];
            setPowerValue(directionPriority, dir, (uint)(i+1));
            for (int j = index; j < i; j++)
            {
                directions[j] = directions[j + 1];
            }
        }
    }

	/// <summary>
	/// Works in two passes. The first derives level and exp from the sacrifices' own sacValue
	/// totals against the exp table. The second runs doTraining on a clone, one sacrifice at a
	/// time, to get the coin cost and the resulting powers. Tiles in allUnits are not changed. An
	/// unknown trainTileId leaves the level fields unset and resultUnit null.
	/// </summary>
	public sacrificeInfo GetSacrificeInfo(string trainTileId, IList<string> sacrificeTileIds){
		sacrificeInfo sacInfo = new sacrificeInfo ();
		UnitTile trainUnit = GetTileById (trainTileId);
		TrainingInfo trainInfo = getTrainInfo();


        if (trainUnit != null) {
            foreach (string sacrificeId in sacrificeTileIds) {
                UnitTile sacUnit = GetTileById (sacrificeId);
                sacInfo.sacrificeValueTotal += sacUnit.sacValue;
            }
            sacInfo.startExp = (int)trainUnit.exp;
            sacInfo.startLvl = (int)trainUnit.level;
            int totalExp = sacInfo.startExp + sacInfo.sacrificeValueTotal;
            // expLimits is indexed [rarity - 1][level - 1], so rarity must be at least 1; the last
            // column of the rarity's row is the exp needed for the top level.
            int levels = trainInfo.expLimits [trainUnit.rarity - 1].Length;
            // Past the top of the table, the level is the row length and the sacrifice value shown
            // is capped at what is needed to reach it, so any excess is not reported.
            if (totalExp >= trainInfo.expLimits [trainUnit.rarity - 1] [levels - 1]) {
                sacInfo.isMaxLvl = true;
                sacInfo.endLvl = levels;
                sacInfo.expToNextLvl = 0;
                sacInfo.sacrificeValueTotal = trainInfo.expLimits [trainUnit.rarity - 1] [levels - 1] - sacInfo.startExp;
            } else {
                sacInfo.isMaxLvl = false;
                // Finds the first limit above totalExp; its index i is the level reached, since
                // column i holds the exp for level i+1. Example: a row of [0, 100, 250, ...] with
                // totalExp 180 stops at i 2, with 70 exp to go.
                for (int i = 0; i < levels; i++) {
                    if (totalExp < trainInfo.expLimits [trainUnit.rarity - 1] [i]) {
                        sacInfo.endLvl = i;
                        sacInfo.expToNextLvl = trainInfo.expLimits [trainUnit.rarity - 1] [i] - totalExp;
                        break;
                    }
                }
            }
        }
        sacInfo.directionPriority = directionPriority;
        sacInfo.unit = trainUnit;
        UnitTile resultingTile = cloneTile(trainUnit);

        int count = 0;
        if (resultingTile != null) {
            for (int i = 0; i < sacrificeTileIds.Count; i++) {
                int cost = doTraining(GetTileById(sacrificeTileIds[i]), resultingTile, directionPriority);
                sacInfo.cost += cost;
                count++;
                // Stops once the clone reaches level 21, so later sacrifices add no cost.
                if (resultingTile.level >= maxLevel()) {
                    break;
                }
            }
            sacInfo.resultUnit = resultingTile;
        }
        return sacInfo;
	}

	/// <summary>
	/// Returns the total exp required for the next level, not the amount still missing.
	/// </summary>
	public uint getExpToNextLevel(UnitTile unit){
		return calculateMinExp (unit.rarity, unit.level + 1);
	}

    /// <summary>
    /// Copies all six directions, so changes to the copy leave the source powers alone.
    /// </summary>
    private UnitPowers clonePowers(UnitPowers powers)
    {
        if (powers == null)
        {
            return null;
        }
        UnitPowers cp = new UnitPowers();
        cp.sw = powers.sw;
        cp.s = powers.s;
        cp.se = powers.se;
        cp.nw = powers.nw;
        cp.n = powers.n;
        cp.ne = powers.ne;
        return cp;
    }

	/// <summary>
	/// Powers and trainDirections are copied rather than shared, so simulated training on the clone
	/// leaves the original tile's powers as they are.
	/// </summary>
	private UnitTile cloneTile(UnitTile unit){
		if (unit == null) {
			return null;
		}
		UnitTile clone = new UnitTile ();
		clone.type = unit.type;
		clone.exp = unit.exp;
		clone.level = unit.level;
		clone.maxStrength = unit.maxStrength;
		clone.maxTotalPower = unit.maxTotalPower;
		clone.name = unit.name;
		clone.origin = unit.origin;
        clone.power = clonePowers(unit.power);
        clone.trainDirections = clonePowers(unit.trainDirections);
        clone.rarity = unit.rarity;
		clone.special = unit.special;
		clone.strength = unit.strength;
		clone.totalPower = unit.totalPower;
		clone.tileId = unit.tileId;
		clone.timeStamp = unit.timeStamp;
		clone.age = unit.age;
		clone.sacValue = unit.sacValue;
		return clone;
	}

	/// <summary>
	/// Level cap for the training simulation; calculateMinExp at this level needs at least 21
	/// columns in each rarity row.
	/// </summary>
	private uint maxLevel(){
		return 21;
	}

	/// <summary>
	/// An unknown direction name reads as 0, and setPowerValue ignores it.
	/// </summary>
	private uint getPowerValue(UnitPowers powers, string direction){
		if ("sw".Equals(direction)) { return powers.sw;}
		if ("s".Equals(direction)) { return powers.s;}
		if ("se".Equals(direction)) { return powers.se;}
		if ("nw".Equals(direction)) { return powers.nw;}
		if ("n".Equals(direction)) { return powers.n;}
		if ("ne".Equals(direction)) { return powers.ne;}
        return 0;
	}

	private void setPowerValue(UnitPowers powers, string direction, uint value) {
		if ("sw".Equals(direction)) { powers.sw = value;}
		else if ("s".Equals(direction)) { powers.s = value;}
		else if ("se".Equals(direction)) { powers.se = value;}
		else if ("nw".Equals(direction)) { powers.nw = value;}
		else if ("n".Equals(direction)) { powers.n = value;}
		else if ("ne".Equals(direction)) { powers.ne = value;}
	}

    struct sacValue {
        public uint tsv;
        public uint tmsv;
    }

	/// <summary>
	/// Applies one sacrifice to updateUnit. It works out the exp and direction values the sacrifice
	/// gives and charges sacCost per point of tsv. It then spreads tmsv into trainDirections and
	/// adds the exp, capped at the exp for level 21. Finally it levels up while exp reaches the
	/// next level's limit, raising one power per level.
	/// </summary>
	private int doTraining(UnitTile sacUnit, UnitTile updateUnit, UnitPowers directionPriority){
		sacValue sacValue = calculateSacValue(sacUnit, updateUnit);
		int cost = calculateTotalTrainCost((float)sacValue.tsv);
		updateTrainDirections(sacUnit, updateUnit, (float)sacValue.tmsv, directionPriority);
		updateUnit.exp+= sacValue.tsv;
		uint minExpForMaxLevel = calculateMinExp(updateUnit.rarity,maxLevel());
		if(updateUnit.exp > minExpForMaxLevel){
			updateUnit.exp = minExpForMaxLevel;
		}
		bool doneTraining=false;
		strOrder[] strInceaseOrder = getStrIncreaseOrder(sacUnit.power); //From weakest to strongest
		// Starts at 1, so the sacrifice's weakest direction at index 0 is never used as the
		// secondary. The index cycles through 1 to 5 and advances only when the secondary
		// direction was used.
		int secondaryDirIndex = 1;
		
		while (!doneTraining) {
			if(updateUnit.level >= maxLevel()){
				doneTraining=true;
				break;
			}
			uint minExp = calculateMinExp(updateUnit.rarity,updateUnit.level+1);
			if(updateUnit.exp >= minExp){
                bool secondaryDirCalled = increaseLevel(updateUnit, strInceaseOrder[secondaryDirIndex].dir, directionPriority);
                if (secondaryDirCalled) {
                    secondaryDirIndex++;
                    if(secondaryDirIndex>=strInceaseOrder.Length){
						secondaryDirIndex=1;
					}
				}
			} else {
				doneTraining=true;
			}
		}
		return cost;
	}

	/// <summary>
	/// Exp is divided by 10 and rounded to the nearest whole number, with halves rounded down: exp
	/// 25 gives ceil(2.0) = 2, and exp 26 gives ceil(2.1) = 3. A same-named sacrifice multiplies
	/// tsv by similarBonusMult but leaves tmsv, which feeds the train directions, unchanged.
	/// </summary>
	private sacValue calculateSacValue(UnitTile sacUnit, UnitTile updateUnit){
		float expMultmin = 10.0f;
        TrainingInfo trainInfo = getTrainInfo();
        sacValue sacValue;
        sacValue.tsv = 0;
        sacValue.tmsv = 0;
        int roundedTsv = Mathf.CeilToInt(sacUnit.exp/expMultmin - 0.5F);
        int bonusTsv = roundedTsv * trainInfo.similarBonusMult;
        if (updateUnit==null || sacUnit.name!=updateUnit.name){
            sacValue.tsv = (uint)roundedTsv;
            sacValue.tmsv = (uint)roundedTsv;
        } else {
            sacValue.tsv = (uint)bonusTsv;
            sacValue.tmsv = (uint)roundedTsv;
        }
        return sacValue;
	}

	/// <summary>
	/// Cost is sacCost times the value rounded up. doTraining passes tsv, so a same-name bonus
	/// raises the cost too.
	/// </summary>
	private int calculateTotalTrainCost(float totalMinSacValue){
        TrainingInfo trainInfo = getTrainInfo();
        return trainInfo.sacCost * Mathf.CeilToInt(totalMinSacValue);
	}

    /// <summary>
    /// The five picks, strongest first, each receive the rounded-up share of 100 times tmsv at 30,
    /// 25, 20, 15 and 10 percent; tmsv 2 adds roughly 60, 50, 40, 30 and 20. A direction picked
    /// more than once collects each of its shares.
    /// </summary>
    private void updateTrainDirections(UnitTile sacUnit, UnitTile updateUnit, float tmsv, UnitPowers directionPriority) {
        float[] expMult = { 0.3F, 0.25F, 0.2F, 0.15F, 0.1F };
        float centMult = 100.0F;
        string[] nextBestDirections = getOrderedTrainDirections(sacUnit, expMult.Length, directionPriority);
        float tmsvCent =  centMult*tmsv;
        for (int i = 0; i < nextBestDirections.Length; i++) {
            setPowerValue(updateUnit.trainDirections, nextBestDirections[i],
                          getPowerValue(updateUnit.trainDirections, nextBestDirections[i]) +
                          (uint)Mathf.CeilToInt(tmsvCent * expMult[i]));
        }
	}

    /// <summary>
    /// Each pick lowers that direction by 1 on a copy, so a direction well above the rest is picked
    /// again: n 5 against s 3 gives n twice before the two tie at 3.
    /// </summary>
    private string[] getOrderedTrainDirections(UnitTile sacUnit, int length, UnitPowers directionPriority) { 
		UnitPowers cloneOfPowers = clonePowers(sacUnit.power);
		string[] orderedDirs = new string[length];
        for (int i = 0; i < length; i++) {
			string bestDir = getStrongestDirection(cloneOfPowers, directionPriority);
			orderedDirs[i] = bestDir;
			setPowerValue(cloneOfPowers, bestDir, getPowerValue(cloneOfPowers, bestDir) - 1);
		}
		return orderedDirs;
	}

    /// <summary>
    /// Collects every direction sharing the highest value, then picks the one with the lowest
    /// priority number. Example: n 3 and s 3 with priorities n 2 and s 4 give n. When all values
    /// are 0, every direction ties.
    /// </summary>
    private string getStrongestDirection(UnitPowers powers, UnitPowers directionPriority) {
        int max = 0;
        string[] dirs = { "sw", "s", "se", "nw", "n", "ne" };
        List<string> maxDirs = new List<string>();
        foreach (string dir in dirs) { 
			uint dirPower = getPowerValue(powers,dir);
			if(dirPower>max){
				max = (int)dirPower;
                maxDirs.Clear();
				maxDirs.Add(dir);
            } else if (dirPower == max) {
                maxDirs.Add(dir);
            }
		}
        int priorityDirInd = 0;
        if (maxDirs.Count > 1) {
            int minPriority = 100;
            for (int i = 0; i < maxDirs.Count; i++) {  
                uint dirPriority = getPowerValue(directionPriority, maxDirs[i]);
                if (dirPriority < minPriority) {
                    priorityDirInd = i;
                    minPriority = (int)dirPriority;
                }
            }
        }
        return maxDirs[priorityDirInd];
	}

	/// <summary>
	/// Sorts the six directions weakest first by subtracting strengths. List.Sort is not stable, so
	/// tied directions have no fixed order.
	/// </summary>
	private strOrder[] getStrIncreaseOrder(UnitPowers powers){
		List<strOrder> orderedList = new List<strOrder>();
		strOrder curStr = new strOrder();
		curStr.dir = "nw";
		curStr.str = (int)powers.nw;
		orderedList.Add(curStr);

		curStr = new strOrder();
		curStr.dir = "n";
		curStr.str = (int)powers.n;
		orderedList.Add(curStr);
		
		curStr = new strOrder();
		curStr.dir = "ne";
		curStr.str = (int)powers.ne;
		orderedList.Add(curStr);
		
		curStr = new strOrder();
		curStr.dir = "sw";
		curStr.str = (int)powers.sw;
		orderedList.Add(curStr);
		
		curStr = new strOrder();
		curStr.dir = "s";
		curStr.str = (int)powers.s;
		orderedList.Add(curStr);
		
		curStr = new strOrder();
		curStr.dir = "se";
		curStr.str = (int)powers.se;
		orderedList.Add(curStr);

		orderedList.Sort(delegate(strOrder a, strOrder b) {
				return a.str - b.str;});
		
		return orderedList.ToArray();
	}

    struct strOrder {
        public string dir;
        public int str;
    }

	/// <summary>
	/// Reads the exp table at the rarity's row and the level's column; both rarity and level must
	/// be at least 1 and within the table.
	/// </summary>
	private uint calculateMinExp(uint rarity, uint level){
        TrainingInfo trainInfo = getTrainInfo();
		return (uint)trainInfo.expLimits[rarity-1][level-1];
	}

    /// <summary>
    /// The strongest pending train direction gains 1 power and its pending value resets to 0. With
    /// nothing pending, the secondary direction gains instead, and only then does this return true.
    /// </summary>
    private bool increaseLevel(UnitTile updateUnit, string secondaryDirection, UnitPowers directionPriority) {
		updateUnit.level = updateUnit.level + 1;
		string directionToIncrease = getStrongestDirection(updateUnit.trainDirections, directionPriority);
        bool secondaryDirCalled = false;
		if(getPowerValue(updateUnit.trainDirections,directionToIncrease)>0){
			setPowerValue(updateUnit.power,directionToIncrease,getPowerValue(updateUnit.power,directionToIncrease)+1);
			setPowerValue(updateUnit.trainDirections,directionToIncrease,0);
        } else {
			setPowerValue(updateUnit.power,secondaryDirection,getPowerValue(updateUnit.power,secondaryDirection)+1);
            secondaryDirCalled = true;
		}
        return secondaryDirCalled;
	}

    public void trainUnit(string upgTileId, string[] sacrificeTileIds, int coinCost, UnitPowers directionPriority) {
        connection.sendTrainUnit(upgTileId, sacrificeTileIds, coinCost, directionPriority);
	}

	/// <summary>
	/// Sacrificed ids are removed from allUnits and collection but not from the deck. The trained
	/// tile replaces its old entry before handleTilesChanged re-sorts, so listeners see the new
	/// stats before onTrainSuccess fires.
	/// </summary>
	private void trainSuccess(ServerMessageUnitTrained message){
		UnitTile trainedUnit = message.trainedUnit;
		if(trainedUnit!=null){
			mDeckModel.allUnits[trainedUnit.tileId] = trainedUnit;
		}
		foreach(string sacUnitId in message.saccedUnitIds){
			mDeckModel.allUnits.Remove(sacUnitId);
			mDeckModel.collection.Remove(sacUnitId);
		}
		handleTilesChanged();
		if(onTrainSuccess!=null){
			onTrainSuccess();
		}
	}

	private void trainFail(ServerMessageUnitTrainFailed message){
		if(onTrainFail!=null){
			onTrainFail();
		}
	}
	
	/// <summary>
	/// Saves locally, then sends the deck to the server. deck[0] is taken as the leader, so the
	/// deck must not be empty. If the leader has no sprite under 2DUnits, the name falls back by
	/// special value (none, swimming or flying); any other special keeps the unit's name.
	/// </summary>
	public void UpdateDeckToServer(){
		OfflineDataController.saveCollection(mDeckModel);
		connection.updateDeck(mDeckModel.deck.ToArray());
		UnitTile leader = GetTileById(mDeckModel.deck[0]);
		string leaderName = leader.name;

		Sprite leaderSprite = Resources.Load<Sprite>("2DUnits/"+leaderName);

        if (leaderSprite == null)
        {
            if (string.IsNullOrEmpty(leader.special))
            {
                leaderName = "default_land";
            }
            else if (leader.special.Equals("swimming"))
            {
                leaderName = "default_water";
            }
            else if (leader.special.Equals("flying"))
            {
                leaderName = "default_air";
            }
        }
	}

	/// <summary>
	/// Runs when a filter's index or enable flag changes. It re-sorts only if the collection is
	/// marked dirty, rebuilds the filtered view, and fires only onFilteredTilesChanged.
	/// </summary>
	public void FilterChanged(){
		if(collectionUnsorted){
			SortCollection();
		}
		ApplyFilters();
		fireOnFilteredTilesChanged();
	}

	/// <summary>
	/// Sorting before ApplyFilters lets filteredCollection inherit the new order. Both events fire,
	/// the full-list event first.
	/// </summary>
	private void handleTilesChanged(){
		SortCollection();
		ApplyFilters();
		fireOnTilesChanged();
		fireOnFilteredTilesChanged();
	}

	private void fireOnFilteredTilesChanged(){
		if (onFilteredTilesChanged != null) {
			onFilteredTilesChanged();
		}
	}
	
	private void fireOnTilesChanged(){
		if (onTilesChanged != null) {
			onTilesChanged();
		}
	}
}
