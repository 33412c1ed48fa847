/*
 * Shared numeric constants for cell size, grid plane height and item crate size, plus development
 * hotkeys R and B for spawning a robot and a bear.
 */
using UnityEngine;

namespace Game
{
  // ReSharper disable InconsistentNaming
  public static class GameConstants
  {
    public const float CellSize = 2f;
    public const float GridHeight = 0f;
    public const float ItemCrateSize = 0.5f;
    
    // DEV
    public const KeyCode DEV_SpawnRobotKeycode = KeyCode.R;
    public const KeyCode DEV_SpawnBearKeycode = KeyCode.B;
  }
  // ReSharper restore InconsistentNaming
}
