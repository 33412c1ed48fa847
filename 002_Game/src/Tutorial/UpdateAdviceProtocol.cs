/*
 * Tutorial advice update: a click position and a highlight rectangle.
 */
using UnityEngine;

namespace Game.Tutorial
{
  public struct UpdateAdviceProtocol
  {
    public Vector3 ClickPosition;
    public Rect HighlightRect;
  }
}
