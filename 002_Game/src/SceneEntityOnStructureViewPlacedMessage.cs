/*
 * Message carrying a placed structure view and whether that view is a conveyor.
 */
namespace Game
{
  public struct SceneEntityOnStructureViewPlacedMessage
  {
    public IStructureView StructureView;
    public bool IsConveyor;
  }
}
