/*
 * Port setup: connection direction, transportation config, position and resource filter.
 */
namespace Game
{
  public struct PortConfig
  {
    public PortConnectionType ConnectionType;
    public PortTransportationConfig TransportationConfig;
    public PortPosition Position;
    public IResourcesFilter ResourcesFilter;
  }
}
