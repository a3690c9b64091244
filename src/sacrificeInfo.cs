/*
 * Holds the inputs and results of one unit sacrifice: the cost, the start and end levels, the
 * experience values, the max-level flag and the source and result units; the constructor zeroes
 * the numbers.
 */
using UnityEngine;

public class sacrificeInfo {

    public int cost { get; set; }
	public int startLvl { get; set; }
    public int endLvl { get; set; }
    public int sacrificeValueTotal { get; set; }
    public int startExp { get; set; }
	public int expToNextLvl { get; set; }
	public bool isMaxLvl { get; set; }
    public UnitTile unit { get; set; }
    public UnitTile resultUnit { get; set; }
    public UnitPowers directionPriority { get; set; }

	public sacrificeInfo(){
		cost = 0;
		startLvl = 0;
		endLvl = 0;
		sacrificeValueTotal = 0;
		startExp = 0;
		expToNextLvl = 0;
		isMaxLvl = false;
	}

}
