// Stand-in for Unity's physics and animation component types; UniRx's triggers name them.
namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public class Collider2D : Component
    {
    }

    public class Collision
    {
    }

    public class Collision2D
    {
    }

    public class Joint2D : Behaviour
    {
    }

    public class Animator : Behaviour
    {
    }
}
