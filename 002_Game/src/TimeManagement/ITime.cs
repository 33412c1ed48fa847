/*
 * Time source with delta and fixed delta time, a time scale getter and setter, and the current
 * time.
 */
namespace Game.TimeManagement
{
  public interface ITime
  {
    float DeltaTime();
    float FixedDeltaTime();
    float TimeScale();
    void SetTimeScale(float scale);
    float GetTime();
  }
}
