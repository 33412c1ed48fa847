/*
 * A port exposes its transportation config and may report one main resource it transfers.
 */
namespace Game
{
  public interface IConnectionPort
  {
    PortTransportationConfig TransportationConfig
    {
      get;
    }
    
    bool TryGetMainTransferResource(out string resourceId);
  }
}
