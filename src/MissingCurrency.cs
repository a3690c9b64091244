using UnityEngine;

/// <summary>
/// Holds the coins, ability points and qualification cost a player lacks.
/// </summary>
public class MissingCurrency  {
	public MissingCurrency() {}
	public int coins;
	public int abilityPoints;
	public int qualCost;
}
