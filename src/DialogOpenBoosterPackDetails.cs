/// <summary>
/// The units of a booster pack for DialogOpenBoosterPack, one egg each.
/// </summary>
public class DialogOpenBoosterPackDetails : DialogBaseDetails
{
    public UnitTile[] units;

    public DialogOpenBoosterPackDetails()
        : base(DialogType.openBooster)
    {
    }
}
