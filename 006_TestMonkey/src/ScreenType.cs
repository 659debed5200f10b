namespace TestMonkey
{
    /// <summary>
    /// The kinds of screen the controller can have open.
    /// </summary>
    public enum ScreenType
    {
        SelectorScreen,
        BreakerMainScreen,
        MuxMainScreen,
        PowerMainScreen
    }
}
