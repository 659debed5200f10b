namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// The button sets the disconnect prompt can offer.
    /// </summary>
    public enum ModuleDisconnectedButtons
    {
        ReconnectWorkOfflineClose = 0,
        ReconnectClose
    }
}
