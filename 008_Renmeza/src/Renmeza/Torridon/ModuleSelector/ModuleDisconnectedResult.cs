namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// The choice made in the disconnect prompt.
    /// </summary>
    public enum ModuleDisconnectedResult
    {
        NotChosen,
        Reconnect,
        WorkOffline,
        CancelScan,
        CloseScreen
    }
}
