namespace Game.Structures.UI
{
    /// <summary>
    /// States of the unit button's bubble, as UIUnitButtonProtocol.BubbleState.
    /// </summary>
    public static class UnitBubbleState
    {
        public const int FirstClick = 0;
    }
}
