/*
 * Development window that exposes its serialized buttons provider so an interactor can bind button
 * clicks.
 */
using Game.UI;
using UIService;
using UnityEngine;

namespace Game.DevelopUtils
{
  public class Dev_AddResourceWindow : UISimpleWindow
  {
    [SerializeField] private ButtonsProvider buttonsProvider;

    public ButtonsProvider ButtonsProvider => buttonsProvider;
  }
}
