// ReSharper disable InconsistentNaming
public static class RecipeKeys
{
  /// <summary>
  /// Recipe ids looked up in recipe data.
  /// </summary>
  public const string LimestoneCrushingRecipeKey = "limestone_crushing";
  public const string CalcinationRecipeKey = "calcination";
}
// ReSharper restore InconsistentNaming
