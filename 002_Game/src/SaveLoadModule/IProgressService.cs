/*
 * Holds the player's progress object, which can be read and replaced.
 */
namespace Game.SaveLoadModule
{
  public interface IProgressService
  {
    PlayerProgress Progress { get; set; }
  }
}
