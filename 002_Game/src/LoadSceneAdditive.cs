/*
 * Message naming a scene to load additively.
 */
namespace Game
{
  public struct LoadSceneAdditive
  {
    public string SceneName;
  }
}
