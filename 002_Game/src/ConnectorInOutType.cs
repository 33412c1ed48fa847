/*
 * Direction a connector allows; the default structure settings give both their connectors
 * Everyone.
 */
namespace Game
{
  public enum ConnectorInOutType
  {
    Everyone,
    In,
    Out
  }
}
