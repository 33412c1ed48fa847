/*
 * Empty component that marks an object as a pooled UI item view.
 */
using UnityEngine;

namespace Game
{
    public class UIPoolItemView : MonoBehaviour
    {
    }
}
