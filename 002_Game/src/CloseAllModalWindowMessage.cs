namespace Game
{
    /// <summary>
    /// Asks every open modal window, pop-up and unit list to close.
    /// </summary>
    public struct CloseAllModalWindowMessage
    {
    }
}
