namespace Game
{
    /// <summary>
    /// The pointer left the hovered resource.
    /// </summary>
    public struct UIResourceHoverEndMessage
    {
    }
}
