// Stand-in for Unity's 3D physics queries: Collider, BoxCollider (an oriented box from center and size in the
// object's local space), RaycastHit, and Physics.Raycast returning the nearest box hit in the layer mask.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // Distance along the ray to where it enters the collider, or null when it misses or starts inside.
        internal virtual float? Intersect(Ray ray) => null;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        // Slab test in local space; a local step of localDir matches one world unit along the ray.
        internal override float? Intersect(Ray ray)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float half = Math.Abs(size[axis]) * 0.5f, lo = center[axis] - half, hi = center[axis] + half;
                if (Math.Abs(d[axis]) < 1e-12f)
                {
                    if (o[axis] < lo || o[axis] > hi) return null;
                    continue;
                }
                float t1 = (lo - o[axis]) / d[axis], t2 = (hi - o[axis]) / d[axis];
                if (t1 > t2) (t1, t2) = (t2, t1);
                enter = Math.Max(enter, t1);
                exit = Math.Min(exit, t2);
                if (enter > exit) return null;
            }
            return enter >= 0f ? enter : (float?)null;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool hit = false;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || !box.gameObject.activeInHierarchy || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                float? t = box.Intersect(ray);
                if (t == null || t.Value > maxDistance || (hit && t.Value >= hitInfo.distance)) continue;
                hit = true;
                hitInfo = new RaycastHit { point = ray.GetPoint(t.Value), distance = t.Value, collider = box };
            }
            return hit;
        }
    }
}
