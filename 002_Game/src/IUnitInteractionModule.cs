/*
 * Settable total duration and time remaining for a unit interaction.
 */
namespace Game
{
  public interface IUnitInteractionModule
  {
    float TotalTime
    {
      get; set;
    }
    float TimeLeft
    {
      get; set;
    }
  }
}
