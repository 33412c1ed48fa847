/*
 * String keys for the five building categories, each value being the category name prefixed with
 * category_.
 */
namespace Game
{
  public static class BuildingCategoryKeys
  {
    public const string Production = "category_production";
    public const string Logistics = "category_logistics";
    public const string Storage = "category_storage";
    public const string Service = "category_service";
    public const string Supplies = "category_supplies";
  }
}
