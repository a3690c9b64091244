/*
 * Keeps only the tile ids whose unit name matches the tile of some entry in the boosted-unit list.
 * With no list set, the ids are left unchanged. It always offers exactly one choice.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeckFilterEvent : DeckFilterBase
{
  BoostedUnit[] mBoostedUnits;

  public DeckFilterEvent()
  {
    mBoostedUnits = null;
    mValueCount = 1;
  }

  public DeckFilterEvent( BoostedUnit[] aBoostedUnit )
  {
    mBoostedUnits = aBoostedUnit;
    mValueCount = 1;
  }

  public BoostedUnit[] boostedUnits
  {
    get{ return mBoostedUnits; }
    set
    {
      mBoostedUnits = value;
      fireOnFilterChanged();
    }
  }

  /// <summary>
  /// This is a linear scan. It is reached only from Filter, after the list has been checked for
  /// null.
  /// </summary>
  private bool isBoosted(string name)
  {
    foreach(BoostedUnit boost in mBoostedUnits)
      if(name == boost.tile)
        return true;

    return false;
  }

  public override void Filter( IList<string> filteredTileIds, Dictionary<string, UnitTile> allUnits )
  {
    if ( mBoostedUnits != null && mEnable )
    {
      UnitTile unit;

      for ( int i=filteredTileIds.Count-1; i>=0; --i )
      {
        unit = allUnits[filteredTileIds[i]];

        if ( unit != null )
        {
          // Ids whose unit entry is null are kept.
          if ( !isBoosted( unit.name ) )
          {
            filteredTileIds.RemoveAt( i );
          }
        }
      }
    }
  }
}
