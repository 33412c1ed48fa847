/*
 * A production resource portion paired with an integer ticket.
 */
namespace Game
{
  public struct ReservedResourcesPortion
  {
    public ProductionResourcePortion ResourcePortion;
    public int Ticket;
  }
}
