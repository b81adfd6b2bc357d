// Stand-in for the Unity engine: layers, colliders and the two physics queries the callers use,
// worked out against the enabled colliders of active objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's LayerMask, this struct holds no mask value and has no conversion to or from
    /// int; only its static name lookups are kept, over a fixed table instead of the project's
    /// layer settings.
    /// </summary>
    public struct LayerMask
    {
        // A fixed table of layer names: Unity's built-in ones and those the plug-in and the game use.
        private static readonly string[] s_names = new string[32];

        static LayerMask()
        {
            string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
            string[] game = { "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "character",
                              "item", "vehicle", "ghost" };
            builtIn.CopyTo(s_names, 0);
            game.CopyTo(s_names, 8);
        }

        public static int NameToLayer(string layerName) => Array.IndexOf(s_names, layerName);

        /// <summary>Unknown names add nothing, as in Unity.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    /// <summary>
    /// Shapes are placed by their transform's world position and scale; rotation is ignored, so a
    /// box stays aligned with the world axes. A ray that starts inside a shape does not hit it.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>
        /// Only box and sphere colliders override these two checks, so a collider of any other type
        /// never hits a ray and never overlaps a sphere here.
        /// </summary>
        internal virtual bool Raycast(Vector3 origin, Vector3 direction, float maxDistance,
            out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        internal virtual bool OverlapsSphere(Vector3 center, float radius) => false;

        internal Vector3 WorldCenter(Vector3 center) => transform.TransformPoint(center);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        private Vector3 HalfExtents
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            }
        }

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance,
            out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter(center);
            Vector3 h = HalfExtents;
            distance = 0f;
            normal = Vector3.zero;
            float near = 0f;
            float far = maxDistance;
            int axis = -1;
            float side = 0f;
            // Slab test: the ray is inside the box where it is between both faces on every axis.
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i];
                float d = direction[i];
                float lo = c[i] - h[i];
                float hi = c[i] + h[i];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float enter = (lo - o) / d;
                float exit = (hi - o) / d;
                float s = -1f;
                if (enter > exit)
                {
                    (enter, exit) = (exit, enter);
                    s = 1f;
                }
                if (enter > near)
                {
                    near = enter;
                    axis = i;
                    side = s;
                }
                far = Math.Min(far, exit);
                if (near > far)
                {
                    return false;
                }
            }
            if (axis < 0)
            {
                return false;
            }
            distance = near;
            normal = axis == 0 ? new Vector3(side, 0f, 0f) : axis == 1 ? new Vector3(0f, side, 0f) : new Vector3(0f, 0f, side);
            return true;
        }

        internal override bool OverlapsSphere(Vector3 point, float radius)
        {
            Vector3 c = WorldCenter(center);
            Vector3 h = HalfExtents;
            var closest = new Vector3(Mathf.Clamp(point.x, c.x - h.x, c.x + h.x),
                Mathf.Clamp(point.y, c.y - h.y, c.y + h.y), Mathf.Clamp(point.z, c.z - h.z, c.z + h.z));
            return (closest - point).sqrMagnitude <= radius * radius;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance,
            out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter(center);
            float r = WorldRadius;
            distance = 0f;
            normal = Vector3.zero;
            Vector3 oc = origin - c;
            float b = Vector3.Dot(oc, direction);
            float inside = oc.sqrMagnitude - r * r;
            float disc = b * b - inside;
            if (inside < 0f || disc < 0f)
            {
                return false;
            }
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t > maxDistance)
            {
                return false;
            }
            distance = t;
            normal = (origin + direction * t - c).normalized;
            return true;
        }

        internal override bool OverlapsSphere(Vector3 point, float radius)
        {
            float reach = WorldRadius + radius;
            return (WorldCenter(center) - point).sqrMagnitude <= reach * reach;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>The nearest hit along the ray within maxDistance, on the layers of the mask.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return false;
            }
            bool found = false;
            foreach (Collider c in Candidates(layerMask))
            {
                if (c.Raycast(origin, dir, maxDistance, out float distance, out Vector3 normal) &&
                    (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit
                    {
                        point = origin + dir * distance,
                        normal = normal,
                        distance = distance,
                        collider = c
                    };
                }
            }
            return found;
        }

        /// <summary>Every collider touching or inside the sphere, in creation order.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return Candidates(layerMask).Where(c => c.OverlapsSphere(position, radius)).ToArray();
        }

        /// <summary>
        /// Positions are read from the transforms at the moment of each query, while Unity by
        /// default sees transform changes only after the next physics step or a call to
        /// Physics.SyncTransforms.
        /// </summary>
        private static IEnumerable<Collider> Candidates(int layerMask)
        {
            return Object.Live.OfType<Collider>().Where(c =>
                c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0).ToList();
        }
    }
}
