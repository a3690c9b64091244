/*
 * Keeps only the tile ids whose unit type equals the selected value: index 0, 1 or 2 picks
 * infantry, cavalry or ranged.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeckFilterType : DeckFilterBase
{
  private string[] mValues;

  public DeckFilterType()
  {
    mValues = new string[] { "infantry", "cavalry", "ranged" };
    mValueCount = mValues.Length;
  }

  public override void Filter( IList<string> filteredTileIds, Dictionary<string, UnitTile> allUnits )
  {
    if ( mValues.Length > 0 && mEnable )
    {
      UnitTile unit;
      // Every id in filteredTileIds must be a key of allUnits, or the indexer throws. Ids whose
      // unit entry is null are kept.
      string value = mValues[index];

      for ( int i=filteredTileIds.Count-1; i>=0; --i )
      {
        unit = allUnits[filteredTileIds[i]];

        if ( unit != null )
        {
          if ( value.CompareTo( unit.type)!=0 )
          {
            filteredTileIds.RemoveAt( i );
          }
        }
      }
    }
  }
}
