/*
 * Pairs one receiving port with one sending port under an integer ID.
 */
namespace Game
{
  public struct ConnectionData
  {
    public int ID;
    public IReceivingPort ReceivingPort;
    public ISendingPort SendingPort;
  }
}
