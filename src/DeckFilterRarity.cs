/*
 * Keeps only units whose rarity equals index + 1, from 1 to 4, walking the list backwards so
 * removals don't shift unvisited ids.
 */
using System.Collections.Generic;

public class DeckFilterRarity:DeckFilterBase{

	private int[] mValues;

	public DeckFilterRarity()
	{
		mValues = new int[]{1,2,3,4};
		mValueCount = mValues.Length;
	}

	public override void Filter(IList<string> filteredTileIds, System.Collections.Generic.Dictionary<string, UnitTile> allUnits){
		if(mValues.Length>0 && mEnable){
			int value = mValues[index];
			UnitTile uTile;
			for (int i = filteredTileIds.Count - 1; i>=0; i--) {
				uTile = allUnits[filteredTileIds[i]];
				if(uTile!=null){
					if(uTile.rarity!=value){
						filteredTileIds.RemoveAt(i);
					}
				}
			}
		}
	}
}
