/*
 * Modes sent as the first payload byte of the connect request, 0 to 3.
 */
namespace BSL_Tools.Settings
{
    public enum ConnectionMode
    {
        Normal = 0,
        FastLin,
        FastLinOnly,
        Uart
    }
}
