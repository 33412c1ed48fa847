/*
 * Display data for a quest panel: customer name, industry, relationship text, avatar and
 * description.
 */
using UnityEngine;

namespace Game.QuestModule
{
  public struct QuestInfoProtocol
  {
    public string CustomerName;
    public string Industry;
    public string Relationship;
    public Sprite Avatar;
    public string QuestDescription;
  }
}
