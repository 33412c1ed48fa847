/*
 * Byte-sized placement of a tutorial message panel: bottom centre or top centre.
 */
namespace Game.Tutorial
{
  public enum MessagePanelPosition : byte
  {
    BottomCenter,
    TopCenter
  }
}
