/*
 * Entity with an explicit parameterless Init step.
 */
using EntityService;

namespace Game
{
  public interface IInitializableEntity : IEntity
  {
    void Init();
  }
}
