/*
 * Kinds of module a structure can hold, with Undefined as the zero default.
 */
namespace Game
{
  public enum StructureModuleType
  {
    Undefined,
    Storage,
    Production,
    Controller,
    Construction,
    Busy,
    Emergency,
    ClickCollider
  }
}
