/*
 * Narrows a list of unit tile ids to the units whose origin equals the selected category. When a
 * boosted-unit event filter is attached, that filter becomes an extra first choice, and its change
 * notifications are passed on as this filter's own.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeckFilterCategory : DeckFilterBase
{
  /// <summary>
  /// These values are compared against each unit's origin; while an event filter is attached, each
  /// of them moves up by one choice.
  /// </summary>
  private string[] mValues;
  private DeckFilterEvent mEventFilter;

  public DeckFilterCategory()
  {
    mValues = new string[]{"humanoid", "nonHumanoid"};
    mValueCount = mValues.Length;
  }

  ~DeckFilterCategory()
  {
    if ( mEventFilter!=null )
    {
      mEventFilter.onFilterChanged -= fireOnFilterChanged;
    }
  }

  public DeckFilterEvent eventFilter
  {
    get{ return mEventFilter; }
    set{ setEventFilter( value ); }
  }

  public void setEventFilter( DeckFilterEvent aEventFilter )
  {
    // Unsubscribe from the previous event filter first, so that its later changes no longer reach
    // this filter.
    if ( mEventFilter!=null )
    {
      mEventFilter.onFilterChanged -= fireOnFilterChanged;
    }

    mEventFilter = aEventFilter;

    if ( mEventFilter!=null )
    {
      mEventFilter.onFilterChanged += fireOnFilterChanged;
      mValueCount = mValues.Length + 1;
    }
    else
    {
      mValueCount = mValues.Length;
    }

    // This always fires, even when the same filter is set again, because the number of choices may
    // have changed.
    fireOnFilterChanged();
  }

  public override void Filter( IList<string> filteredTileIds, Dictionary<string, UnitTile> allUnits )
  {
    if ( mValues.Length > 0 && mEnable )
    {
      // Choice 0 belongs to the event filter when one is set. For example, with an event filter
      // attached, index 2 selects mValues[1] ("nonHumanoid"); without one, index 1 selects it.
      if ( mEventFilter!=null && index == 0 )
      {
        mEventFilter.Filter( filteredTileIds, allUnits );
      }
      else
      {
        // Offset by one because slot 0 is taken by the event filter, when there is one.
        string value = mValues[mEventFilter!=null ? index -1 : index];
        UnitTile unit;

        // Walks backwards so that RemoveAt does not shift the ids still to be visited. Every id
        // must be a key of allUnits.
        for ( int i=filteredTileIds.Count-1; i>=0; --i )
        {
          unit = allUnits[filteredTileIds[i]];

          if ( unit != null && value.CompareTo( unit.origin )!=0 )
          {
            filteredTileIds.RemoveAt( i );
          }
        }
      }
    }
  }
}
