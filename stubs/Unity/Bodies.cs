// Stand-in for UnityEngine: written from this mod's calls, not the library itself.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        /// <summary>
        /// This gives a zero-size box at the transform, unlike Unity, whose bounds enclose the
        /// collider's shape.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
    public class CapsuleCollider : Collider { public float radius = 0.5f, height = 2; }
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1, maxAngularVelocity = 7;
        public bool useGravity = true, isKinematic;
    }
    public class Collision
    {
        public GameObject gameObject;
        public Collider collider;
        public Transform transform => gameObject ? gameObject.transform : null;
    }
}
