/*
 * Base for collection filters: a filter selects one of mValueCount values by index, can be
 * switched off, and raises onFilterChanged when either changes so the controller re-filters.
 */
using System.Collections.Generic;

public abstract class DeckFilterBase{
	
	public delegate void OnFilterChanged();
	public event OnFilterChanged onFilterChanged;

	protected int mIndex = 0;
	public int index{
		get {return mIndex;}
		// Clamps to 0..mValueCount-1 and fires even when unchanged; with mValueCount 0, a
		// non-negative value sets -1.
		set {
			if(value<0){
				mIndex = 0;
			} else if (value>=mValueCount){
				mIndex = mValueCount-1;
			} else {
				mIndex = value;
			}
			fireOnFilterChanged();
		}
	}

	protected int mValueCount = 0;
	public int valuesCount{
		get {return mValueCount;}
	}

	protected bool mEnable = true;
	public bool enable{
		get {return mEnable;}
		set {if(value!=mEnable){
				mEnable = value;
				fireOnFilterChanged();
			}
		}
	}

	protected void fireOnFilterChanged(){
		if(onFilterChanged!=null){
			onFilterChanged();
		}
	}

	public virtual void Filter(IList<string> filteredTileIds, Dictionary<string,UnitTile> allUnits){
	}
}
