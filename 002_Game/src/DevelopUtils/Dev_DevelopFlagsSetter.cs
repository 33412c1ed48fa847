/*
 * Scene component that adds the skip-tutorial flag when Zenject injects the flags manager, if its
 * inspector checkbox is set.
 */
using Services;
using UnityEngine;
using Zenject;

namespace Game.DevelopUtils
{
  public class Dev_DevelopFlagsSetter : MonoBehaviour
  {
    [Inject]
    public void Inject(IFlagsManager flags)
    {
      if(skipTutorial)
        flags.AddFlag<SkipTutorialFlag>();
    }
    
    [SerializeField] private bool skipTutorial = false;
  }
}
