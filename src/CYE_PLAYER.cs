/// <summary>
/// Sides of play. A squad person starts at NONE until SetPlayer is called.
/// </summary>
public enum CYE_PLAYER
{
    PLAYER1,
    PLAYER2,
    NEUTRAL,
    NONE,
    MAX
}
