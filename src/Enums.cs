/// <summary>
/// Tutorial parts in play order; None is a player who has not started, Done one who finished.
/// </summary>
public enum TutorialPart
{
    None,
    One,
    Two,
    Three,
    Four,
    Five,
    Done
}

/// <summary>
/// TutorialMatchController.getNextPhase adds 1 to the current phase, so each EnemyN has to follow
/// its PlayerN directly.
/// </summary>
public enum TutorialPhase
{
    Start,
    PlayerOne,
    EnemyOne,
    PlayerTwo,
    EnemyTwo,
    PlayerThree,
    EnemyThree,
    Dialog,
    Done
}

public enum TutorialMessage
{
    None,
    Drag,
    Higher,
    Matching,
    CaptureMultiple,
    UseFlying,
    UseSwimming,
    TryAgain,
    BoostSwamp,
    PenaltySwamp,
    PenaltyDesert,
    timed_2,
    timed_4,
    timed_5
}

public enum TileStatus
{
    undefined,
    hand,
    board,
    opponent
}

public enum TileOwner
{
    player,
    opponent
}

public enum SlotType
{
    Collection,
    Deck,
    BattleDeck,
    Board
}

public enum TerrainType
{
    Normal,
    Mountain,
    Water,
    Hill,
    Forest,
    Plains,
    Swamp,
    Ruins,
    Desert,
    Fort,
    Ice
}

public enum TerrainState
{
    Enabled,
    Disabled,
    Highlight
}

public enum MusicFile
{
    none,
    main,
    match
}

/// <summary>
/// In the order of AudioManager's sfxClips indices.
/// </summary>
public enum SfxSingle
{
    card_select,
    card_deselect,
    card_landing,
    card_attack,
    card_defend,
    card_plus,
    card_minus,
    match_win,
    match_lose,
    terrain_focus,
    turn_change,
    card_turn,
    card_deal,
    UI_click,
    UI_dialog_forfeit,
    button_click_head,
    button_click,
    claim_currency,
    claim_keys,
    transition_sacrifise,
    open_chest,
    open_egg
}

public enum SfxGroup
{
    card_attack,
    card_zoom,
    terrain_turn
}

public enum SwipeDirection
{
    None,
    Up,
    Down,
    Left,
    Right
}

public enum GlitterMode
{
    Common,
    Rare,
    Epic,
    Exotic
}

/// <summary>
/// TaskSceneController.scrollButtons casts the view index to this type: Task 0, Key 1,
/// Achievement 2.
/// </summary>
public enum TaskType
{
    Task = 0,
    Key = 1,
    Achievement = 2,
    Quest = 3,
    Back = 4
}

public enum KeyClaimMode
{
    slow,
    fast
}

public enum KeyClaimState
{
    normal,
    pressed,
    ready
}

public enum toastIconType
{
    quest,
    task
}

public enum priceType
{
    coins,
    qual
}

public enum ShopOfferType
{
    boosters,
    abilities,
    qual
}
