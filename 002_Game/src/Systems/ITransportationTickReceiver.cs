/*
 * Receives a transportation tick carrying the elapsed time step.
 */
using EntityService;


namespace Game.Systems
{
  public interface ITransportationTickReceiver
  {
    void TransportationTick(float dt);
  }
}
