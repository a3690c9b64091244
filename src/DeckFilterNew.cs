/*
 * Keeps only the tile ids whose unit age equals the single selectable value, "new". Ids whose unit
 * entry is null are left in place.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeckFilterNew : DeckFilterBase
{
  private string[] mValues;

  public DeckFilterNew()
  {
    mValues = new string[] { "new" };
    mValueCount = mValues.Length;
  }

  public override void Filter( IList<string> filteredTileIds, Dictionary<string, UnitTile> allUnits )
  {
    if ( mValues.Length > 0 && mEnable )
    {
      UnitTile unit;
      string value = mValues[index];

      // Iterates from the end so that removals do not shift indices not yet visited.
      for ( int i=filteredTileIds.Count-1; i>=0; --i )
      {
        unit = allUnits[filteredTileIds[i]];

        if ( unit != null )
        {
          if ( value.CompareTo( unit.age)!=0 )
          {
            filteredTileIds.RemoveAt( i );
          }
        }
      }
    }
  }
}
