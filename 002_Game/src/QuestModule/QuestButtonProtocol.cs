/*
 * Setup data for a quest button: quest name, click command and parent transform.
 */
using UniRx;
using UnityEngine;

namespace Game.QuestModule
{
  public struct QuestButtonProtocol
  {
    public string QuestName;
    public ReactiveCommand ClickCommand;
    public Transform Parent;
  }
}
