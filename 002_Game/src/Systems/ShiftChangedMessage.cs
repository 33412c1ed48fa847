namespace Game.Systems
{
    /// <summary>
    /// A work shift began or ended.
    /// </summary>
    public struct ShiftChangedMessage
    {
    }
}
