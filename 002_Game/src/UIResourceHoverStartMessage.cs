/*
 * Message carrying the id of a resource at the start of a hover.
 */
namespace Game
{
  public struct UIResourceHoverStartMessage
  {
    public string ResourceId;
  }
}
