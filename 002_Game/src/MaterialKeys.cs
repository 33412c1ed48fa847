/*
 * String keys for materials used by building previews, demolish and construction zone
 * highlighting, the floor, sending and receiving port highlights, and the construction hologram.
 */
namespace Game
{
  public static class MaterialKeys
  {
    public const string BuildingViewCommonViewMaterialKey = "building_view_common_material";
    public const string BuildingViewWarningMaterialKey = "building_view_warning_material";
    public const string BuildingViewErrorMaterialKey = "building_view_error_material";
    /// <summary>
    /// This key has the same string as the error material key, so the demolish zone resolves to the
    /// same material as the error preview.
    /// </summary>
    public const string DemolishZoneMaterialKey = "building_view_error_material";
    public const string FloorMaterial = "floor_material";
    public const string ConstructionZoneHighlightMaterial = "construct_zone_highlight_material";
    public const string SendingPortHighlightMaterial = "sending_port_highlight_material";
    public const string ReceivingPortHighlightMaterial = "receiving_port_highlight_material";
    public const string ConstructionHologramMaterial = "M_Hologram";
  }
}
