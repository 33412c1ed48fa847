// Stand-in for Unity's asset types; a loaded asset is a blank placeholder named by its key.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}

namespace UnityEngine
{
    /// <summary>An engine operation that finishes on a later frame.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine
{
    /// <summary>A yield that a coroutine waits on while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : System.Collections.IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }
}

namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}

namespace UnityEngine
{
    /// <summary>Unused by the project; UniRx lists it among the yield instructions.</summary>
    public sealed class WWW : CustomYieldInstruction
    {
        public override bool keepWaiting => false;
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
    }
}
