/// <summary>
/// Shared constant: the CYE_PLAYER value that stands for no player.
/// </summary>
public static class CYEGlobal
{
    public const CYE_PLAYER PlayerNone = CYE_PLAYER.NONE;
}
