/*
 * Serializable bundle of a button with its fill and background images, its label, and a flag
 * opting it out of automatic state groups.
 */
using System;
using TMPro;
using UnityEngine.UI;

namespace Game.UI
{
  [Serializable]
  public struct ButtonInfo
  {
    public Button button;
    public Image fillImage;
    public Image bgImage;
    public TextMeshProUGUI label;
    public bool noAutoChangeStateGroup;
  }
}
