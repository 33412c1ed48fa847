/*
 * Resource id strings; Soda matches the sodium_carbonate key used by the development reward and
 * resources window.
 */
namespace Game
{
  public static class ProductionResourceKeys
  {
    public const string Limestone = "Limestone";
    public const string Water = "reagent_water";
    public const string Soda = "sodium_carbonate";
    public const string NaCL = "sodium_chloride";
    public const string Ammonia = "ammonia";
  }
}
