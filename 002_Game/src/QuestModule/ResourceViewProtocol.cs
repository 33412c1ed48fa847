/*
 * Display data for a resource widget: id, icon, total as text and name.
 */
using UnityEngine;

namespace Game.QuestModule
{
  public struct ResourceViewProtocol
  {
    public string ResourceId;
    public Sprite ResourceIcon;
    public string TotalResourceValue;
    public string Name;
  }
}
