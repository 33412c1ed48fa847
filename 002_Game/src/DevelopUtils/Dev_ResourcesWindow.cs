/*
 * Development window that maps resource keys to serialized ResourceView widgets and sets one
 * widget's shown text by its key.
 */
using Core;
using Game.QuestModule;
using Game.UI;
using Game.Utils;
using UIService;
using UnityEngine;
using UnityEngine.UI;

namespace Game.DevelopUtils
{
  public class Dev_ResourcesWindow : UISimpleWindow
  {
    [SerializeField] private SerializableDictionary<string, ResourceView> resourceViews;

    public void UpdateResourceViews(string key, string value)
    {
      resourceViews[key].UpdateValue(value);
    }
    
    
  }
}
