/*
 * Chooses the erase payload: Range sends start and end, the others send none.
 */
namespace BSL_Tools.Settings
{
    public enum EraseMode
    {
        FullChip = 0,
        Range,
        UsedArea
    }
}
