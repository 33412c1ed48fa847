/*
 * Chooses a named state on a MonoStateGroup from the screen's aspect ratio. It recomputes a label
 * in Start, in OnEnable and in every LateUpdate, but only acts when the label changes. Width is
 * divided by height, the result is cut to two decimals and matched against a fixed table of ratio
 * names. A ratio that is not in the table produces an empty label, which is recorded but applies
 * nothing, so the group keeps its previous state.
 */
using Game.Utils.MonoState.Core;
using UnityEngine;

namespace Game.Utils.MonoState
    {
    [RequireComponent(typeof(MonoStateGroup))]
    public class MonoResolutionController : MonoBehaviour
    {
        [SerializeField]
        private MonoStateGroup group;
        
        private string _lastAspect;

        /// <summary>
        /// In the editor, fills the group reference from the same GameObject if it was left empty.
        /// RequireComponent guarantees a MonoStateGroup is there to find.
        /// </summary>
        private void OnValidate()
        {
            if (group == null)
                group = GetComponent<MonoStateGroup>();
        }

        private void Start()
        {
            UpdateState();
        }

        private void OnEnable()
        {
            UpdateState();
        }

        [ExecuteAlways]
        private void LateUpdate()
        {
            UpdateState();
        }
        
        private void UpdateState()
        {
            var aspect = GetAspectRatio(Screen.width, Screen.height);
            // Returning early when the label is unchanged stops the group from being reapplied
            // every frame.
            if (string.Equals(aspect, _lastAspect)) return;
            
            _lastAspect = aspect;

            // Only non-empty labels reach the group. The value is still stored above, so the next
            // known ratio counts as a change and is applied.
            if(!string.IsNullOrEmpty(_lastAspect))
                group.ApplyStateToTarget(_lastAspect);
        }
        
        private string GetAspectRatio(int screenWidth, int screenHeight)
        {
            // Example: 1080×1920 gives 0.5625, which "F2" formats as "0.56". Substring keeps four
            // characters, so that text parses back to 0.56 and maps to "9:16".
            var ratio = (float)screenWidth / screenHeight;
            var ratioText = ratio.ToString("F2").Substring(0, 4);
            var value = global::Core.ParseUtil.GetFloatByCulture(ratioText);

            switch (value)
            {
                case var n when n == 0.36f:
                case var n1 when n1 == 0.37f:
                case var n2 when n2 == 0.39f:
                    return "2:3";
                
                case var n when n == 0.41f:
                    return "9:21";
                
                case var n when n == 0.43f:
                    return "9:21";

                case var n when n == 0.45f:
                    return "9:20";
                    
                case var n when n == 0.46f:
                    return "6:13";
                
                case var n when n == 0.47f:
                    return "9:19";

                case var n when n == 0.49f:
                    return "9:19";
                
                case var n when n == 0.50f:
                    return "9:19";
                
                case var n when n == 0.56f:
                    return "9:16";
                
                case var n when n == 0.7f:
                    return "7:10";
                
                case var n when n == 0.75f:
                    return "3:4";
                
                case var n when n == 0.8f:
                    return "4:5";
                
                case var n when n == 0.83f:
                    return "4:5";
                
                case var n when n == 0.84f:
                    return "4:5";

                default:
                    return string.Empty;
            }
        }
    }
}
