/// <summary>
/// Input modes of the game; MAX comes last, after NONE.
/// </summary>
public enum CYEINPUTMODE
{
    GAME,
    ITEMS,
    SETUPPHASE,
    MAIN_MENU,
    NONE,
    MAX
}
