/*
 * Byte-sized port kind: Default plus liquid, gas, water, steam and condensate variants.
 */
namespace Game
{
  public enum PortType : byte
  {
    Default,
    Liquid,
    HeavyGas,
    LightGas,
    Water,
    Steam,
    Condensate
  }
}
