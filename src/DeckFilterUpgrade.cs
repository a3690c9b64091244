/*
 * Given a reference unit, removes the reference tile itself and every unit with a higher rarity,
 * keeping the rest. With no reference unit set, the list is left unchanged.
 */
using System.Collections.Generic;

public class DeckFilterUpgrade : DeckFilterBase
{
  UnitTile mUnit;

  public DeckFilterUpgrade()
  {
    mUnit = null;
    mValueCount = 1;
  }

  public DeckFilterUpgrade(UnitTile unit)
  {
    mUnit = unit;
    mValueCount = 1;
  }

  public UnitTile unit
  {
    get{ return mUnit; }
    set
    {
      mUnit = value;
      fireOnFilterChanged();
    }
  }

  public override void Filter( IList<string> filteredTileIds, Dictionary<string, UnitTile> allUnits )
  {
    if ( mUnit != null && mEnable )
    {
      UnitTile unit;

      for ( int i=filteredTileIds.Count-1; i>=0; --i )
      {
        unit = allUnits[filteredTileIds[i]];

        if ( unit != null )
        {
          // For example, if the reference has rarity 2, other units of rarity 2 or below stay,
          // while units of rarity 3 are removed.
          if ( mUnit.tileId == unit.tileId || mUnit.rarity < unit.rarity)
          {
            filteredTileIds.RemoveAt( i );
          }
        }
      }
    }
  }
}
