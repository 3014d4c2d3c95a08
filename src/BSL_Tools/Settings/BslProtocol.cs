namespace BSL_Tools.Settings
{
    /// <summary>
    /// The bootstrap loader protocol of a target; V4 takes one more byte in a 100TP page.
    /// </summary>
    public enum BslProtocol
    {
        V1 = 1,
        V2,
        V3,
        V4
    }
}
