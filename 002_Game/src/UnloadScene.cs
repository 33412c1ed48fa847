/*
 * Message naming a scene to unload.
 */
namespace Game
{
  public struct UnloadScene
  {
    public string SceneName;
  }
}
