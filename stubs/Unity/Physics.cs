// Stand-in for UnityEngine: written from this mod's calls, not the library itself.
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider => null;
        public Transform transform => null;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hit = default;
            var d = direction.normalized;
            // Unlike Unity, which tests scene colliders, this stub only hits a flat ground plane
            // at y = 0, and the hit's collider and transform stay null.
            if (layerMask == 0 || origin.y < 0 || d.y >= -1e-6f) return false;
            float t = origin.y / -d.y;
            if (t > maxDistance) return false;
            hit.point = origin + d * t; hit.point.y = 0; hit.normal = Vector3.up; hit.distance = t;
            return true;
        }
    }
}
