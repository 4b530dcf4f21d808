/// <summary>
/// Block colours. The numbers follow StageData.ColorName, because stage goals and break effects
/// cast between the two enums by number.
/// </summary>
public enum TBBlockColorName
{
    WHITE = 0,
    BLUE,
    GRAY,
    BROWN,
    MINT,
    YELLOW,
    GREEN,
    ORANGE,
    RED,
    PINK,
    PURPLE,
    GRAY2,
    NONE
}

/// <summary>
/// Reward kinds, cast from the tables' and the server's reward_type numbers.
/// </summary>
public enum TBItemType
{
    Gold = 0,
    Cat = 1,
    Product = 2,
    RemoveAD = 3
}

/// <summary>
/// Store tabs; the numbers are the product table's product_type and the tab index.
/// </summary>
public enum TBProductType
{
    Gold = 0,
    Cat = 1,
    Special = 2
}

/// <summary>
/// normal is the survival (timed) mode. Saves store the number, so the values must stay.
/// </summary>
public enum TBGameMode
{
    normal = 0,
    stage = 1,
    bomb = 2
}

public enum TBGameStatus
{
    Idle,
    StartDelay,
    SelectBlockGroup,
    PlaceObject,
    ItemSelect,
    ItemUse,
    GameOver
}

/// <summary>
/// 0 is left unnamed: a new tile starts at 0, so its first SetBlockStatus is never skipped as
/// "unchanged".
/// </summary>
public enum TBBlockStatus
{
    None = 1,
    Filled,
    Select,
    Hint
}

/// <summary>
/// Window types; each name is also the window prefab's Resources path.
/// </summary>
public enum TBWindowType
{
    Title,
    GamePlay,
    YesNoPopup,
    OkPopup,
    ADRewardList,
    MessagePopup,
    StorePopup,
    PausePopup,
    SettingPopup,
    TutorialPopup_2,
    TutorialPopup_3,
    SuvivorHelp,
    BombHelp,
    GameOver,
    TimeOver,
    StageClear,
    StageFail,
    StageComplete,
    FaceBookRewardPopup
}

/// <summary>
/// The names are also localization keys.
/// </summary>
public enum TBGameOverType
{
    NoSpace,
    TimeOver,
    Bomb,
    StageClear,
    LockOfMoveCount
}

public enum TBBlockGroupArea
{
    DragArea,
    DropArea,
    NextArea,
    HitArea
}

public enum TBUpcomingBlockFillMode
{
    AddNewOnAllEmpty,
    AddNewOnAnyUse
}
