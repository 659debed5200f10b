namespace TorridonTerminal
{
    /// <summary>
    /// The screens InternalController sets up: the selection screen and a device's terminal screen.
    /// </summary>
    public enum ScreenType
    {
        SelectorScreen,
        TerminalScreen
    }
}
