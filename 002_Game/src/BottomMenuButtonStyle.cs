/*
 * Serializable layout values for one bottom-menu button state; the button protocol holds one for
 * selected and one for deselected.
 */
using System;
using UnityEngine;

namespace Game
{
  [Serializable]
  public struct BottomMenuButtonStyle
  {
    public Vector2 minLayoutSize;
    public Vector2 iconPosition;
    public Vector2 iconSize;
    public Vector2 textSize;
    public float lightBackgroundValue;
  }
}
