/*
 * Structure component that is advanced by a time step passed to Update.
 */
namespace Game
{
  public interface IStructureTickReceiver
  {
    void Update(float dt);
  }
}
