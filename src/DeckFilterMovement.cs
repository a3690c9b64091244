/*
 * Keeps units by movement type: index 0 keeps units with no special, 1 keeps swimming only and 2
 * keeps flying only.
 */
using System;
using System.Collections.Generic;

public class DeckFilterMovement:DeckFilterBase{
	
	private string[] mValues;

	public DeckFilterMovement()
	{
		mValues = new string[]{"", "swimming", "flying"};
		mValueCount = mValues.Length;
	}

	public override void Filter(IList<string> filteredTileIds, System.Collections.Generic.Dictionary<string, UnitTile> allUnits){
		if(mValues.Length>0 && mEnable){
			string value = mValues[index];
			UnitTile uTile;
			// Walks backwards so RemoveAt leaves the unvisited indexes unchanged. Each id must be
			// a key in allUnits, or the indexer throws.
			for (int i = filteredTileIds.Count - 1; i>=0; i--) {
				uTile = allUnits[filteredTileIds[i]];
				if(uTile!=null){
					if(mIndex==0){
						if(!string.IsNullOrEmpty(uTile.special)){
							filteredTileIds.RemoveAt(i);
						}
					} else if(value.CompareTo(uTile.special)!=0){
						filteredTileIds.RemoveAt(i);
					}
				}
			}
		}
	}
}
