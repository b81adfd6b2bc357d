/*
 * Draws the planting overlay with Unity LineRenderers kept in three pools under one persistent
 * root object: row polylines, upright control-point markers and circles around unplanted slots.
 * Apply receives freshly computed geometry each time. It fills pool entries 0..n-1 through Get,
 * which grows a pool on demand, and it disables entries from n onward instead of destroying them,
 * so renderers are reused from call to call. EnsureRoot must run before Get, because Get parents
 * new objects under the root. One material is shared by every renderer and is created lazily from
 * the first shader that can be found.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AdvancedPlanting
{
    /// <summary>
    /// Renders the placement curve overlay: row lines, control-point markers and "grows
    /// on" rings around each target point, using persistent pooled LineRenderers.
    /// </summary>
    public sealed class CurveRenderer
    {
        /// <summary>
        /// GetMaterial tries these in order, and the first one that Shader.Find returns becomes the
        /// overlay material, so the order sets the preference.
        /// </summary>
        private static readonly string[] ShaderCandidates =
        {
            "Sprites/Default",
            "Particles/Standard Unlit",
            "Legacy Shaders/Particles/Alpha Blended",
            "Hidden/Internal-Colored",
            "Standard"
        };

        /// <summary>
        /// Number of points in each ring. Ring renderers have loop enabled, so the last point joins
        /// the first and 16 points give a closed 16-sided polygon.
        /// </summary>
        private const int RingSegments = 16;

        /// <summary>
        /// Ring colours are chosen by slot status in Apply. BlockedRing also tints every row line
        /// when the warning flag is set.
        /// </summary>
        private static readonly Color ValidRing = new Color(0.35f, 0.95f, 0.45f, 0.85f);
        private static readonly Color BlockedRing = new Color(1f, 0.3f, 0.25f, 0.9f);
        private static readonly Color PendingRing = new Color(0.85f, 0.85f, 0.8f, 0.6f);
        /// <summary>
        /// Used for the control point at snapIndex.
        /// </summary>
        private static readonly Color SnapColor = new Color(0.4f, 0.85f, 1f, 1f);

        private readonly ModConfig _config;
        /// <summary>
        /// Created once by GetMaterial and shared by every pooled renderer. It stays null if no
        /// candidate shader is found.
        /// </summary>
        private Material _material;

        /// <summary>
        /// Parent of all pooled renderer objects, kept across scene loads by DontDestroyOnLoad.
        /// Destroying it destroys its children, so pool entries are only usable while it lives.
        /// </summary>
        private GameObject _root;
        private readonly List<LineRenderer> _lines = new List<LineRenderer>();
        private readonly List<LineRenderer> _markers = new List<LineRenderer>();
        private readonly List<LineRenderer> _rings = new List<LineRenderer>();
        /// <summary>
        /// Scratch buffer reused for every ring, so drawing rings allocates no arrays. Its length
        /// must equal RingSegments because SetPositions takes the whole array.
        /// </summary>
        private readonly Vector3[] _ringBuffer = new Vector3[RingSegments];
        /// <summary>
        /// Keeps the missing-shader warning to one log entry, even though GetMaterial repeats the
        /// lookup for each new renderer.
        /// </summary>
        private bool _warnedShader;

        public CurveRenderer(ModConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Config values are read on every call, so changes show on the next redraw. Because
        /// snapped is just i == snapIndex, any index outside the control-point range, such as -1,
        /// highlights none. A null slots list hides all rings.
        /// </summary>
        public void Apply(List<List<Vector3>> rowLines, List<Vector3> controlPoints,
            int snapIndex, List<PlantSlot> slots, float growRadius, bool warning)
        {
            EnsureRoot();
            float width = _config.CurveWidth.Value;
            bool showCurve = _config.ShowCurve.Value;
            // With ShowCurve off, lineCount is 0, the loop is skipped and Disable hides every row
            // renderer.
            int lineCount = showCurve ? rowLines.Count : 0;

            Color rowColor = warning ? BlockedRing : _config.CurveColor.Value;
            for (int i = 0; i < lineCount; i++)
            {
                LineRenderer lr = Get(_lines, i, "row", false);
                List<Vector3> pts = rowLines[i];
                // positionCount is set before SetPositions so the renderer draws exactly pts.Count
                // points.
                lr.positionCount = pts.Count;
                lr.SetPositions(pts.ToArray());
                lr.startWidth = lr.endWidth = width;
                // The first row keeps the full alpha and the other rows use 55% of it. For
                // example, an alpha of 0.8 becomes 0.44 for rows 1 and up.
                Color c = i == 0 ? rowColor : new Color(rowColor.r, rowColor.g, rowColor.b, rowColor.a * 0.55f);
                lr.startColor = lr.endColor = c;
                lr.enabled = true;
            }
            // Hides pooled row renderers left over from an earlier call that had more rows.
            Disable(_lines, lineCount);

            Color markerColor = _config.ControlPointColor.Value;
            for (int i = 0; i < controlPoints.Count; i++)
            {
                LineRenderer lr = Get(_markers, i, "cp", false);
                Vector3 p = controlPoints[i];
                bool snapped = i == snapIndex;
                // The snapped point gets height 2.2, the first point 1.6 and the others 1.2.
                // Snapping wins, so a snapped first point is 2.2. Each marker starts 0.05 above
                // its point and tapers from a wide base down to half the curve width.
                float len = snapped ? 2.2f : i == 0 ? 1.6f : 1.2f;
                lr.positionCount = 2;
                lr.SetPosition(0, p + Vector3.up * 0.05f);
                lr.SetPosition(1, p + Vector3.up * len);
                lr.startWidth = width * (snapped ? 4f : 2.5f);
                lr.endWidth = width * 0.5f;
                Color c = snapped ? SnapColor : markerColor;
                lr.startColor = lr.endColor = c;
                lr.enabled = true;
            }
            Disable(_markers, controlPoints.Count);

            int ringCount = 0;
            // Rings are drawn only when enabled, when slots exist and when the radius exceeds
            // 0.05. Otherwise ringCount stays 0 and the Disable call below hides every ring.
            if (_config.ShowGrowRadius.Value && slots != null && growRadius > 0.05f)
            {
                foreach (PlantSlot slot in slots)
                {
                    // Planted slots get no ring, so ring indices are packed and do not follow slot
                    // indices.
                    if (slot.IsPlanted)
                    {
                        continue;
                    }
                    LineRenderer lr = Get(_rings, ringCount++, "ring", true);
                    // Builds an orthonormal basis (u, v) perpendicular to the slot normal so the
                    // ring lies flat on sloped ground. A near-zero normal falls back to straight
                    // up.
                    Vector3 normal = slot.Normal.sqrMagnitude > 0.01f ? slot.Normal.normalized : Vector3.up;
                    Vector3 u = Vector3.Cross(normal, Vector3.forward);
                    // A normal almost parallel to forward gives a near-zero cross product, so
                    // right is used instead. For normal = up, u = up × forward = (1,0,0) and v =
                    // (0,0,-1).
                    if (u.sqrMagnitude < 0.01f)
                    {
                        u = Vector3.Cross(normal, Vector3.right);
                    }
                    u.Normalize();
                    Vector3 v = Vector3.Cross(normal, u);
                    // Raised 0.1 along the normal so the ring sits above the surface.
                    Vector3 center = slot.Position + normal * 0.1f;
                    for (int i = 0; i < RingSegments; i++)
                    {
                        // Angles are evenly spaced, 22.5 degrees apart from 0 to 337.5 for 16
                        // segments. The loop flag closes the last gap.
                        float angle = i * Mathf.PI * 2f / RingSegments;
                        _ringBuffer[i] = center + (u * Mathf.Cos(angle) + v * Mathf.Sin(angle)) * growRadius;
                    }
                    lr.positionCount = RingSegments;
                    lr.SetPositions(_ringBuffer);
                    lr.startWidth = lr.endWidth = width * 0.6f;
                    // Valid is green, pending is grey and every other status is red.
                    Color c = slot.IsValid ? ValidRing : slot.IsPending ? PendingRing : BlockedRing;
                    lr.startColor = lr.endColor = c;
                    lr.enabled = true;
                }
            }
            Disable(_rings, ringCount);
        }

        /// <summary>
        /// Hides every pooled renderer but keeps the renderers and the root, so the next Apply can
        /// reuse them.
        /// </summary>
        public void HideAll()
        {
            Disable(_lines, 0);
            Disable(_markers, 0);
            Disable(_rings, 0);
        }

        /// <summary>
        /// Destroying the root destroys every pooled renderer with it. The pools are cleared so the
        /// next Apply builds fresh ones. The cached material is kept.
        /// </summary>
        public void Destroy()
        {
            if (_root != null)
            {
                UnityEngine.Object.Destroy(_root);
            }
            _root = null;
            _lines.Clear();
            _markers.Clear();
            _rings.Clear();
        }

        /// <summary>
        /// Disables pool entries from index from to the end. Entries that are already disabled are
        /// left alone, and null entries are skipped.
        /// </summary>
        private static void Disable(List<LineRenderer> pool, int from)
        {
            for (int i = from; i < pool.Count; i++)
            {
                if (pool[i] != null && pool[i].enabled)
                {
                    pool[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Creates the root when it is null, which includes a root Unity has destroyed. The pools
        /// are cleared at that point because their renderers were children of the old root.
        /// </summary>
        private void EnsureRoot()
        {
            if (_root != null)
            {
                return;
            }
            _root = new GameObject("AdvancedPlanting_Overlay");
            UnityEngine.Object.DontDestroyOnLoad(_root);
            _lines.Clear();
            _markers.Clear();
            _rings.Clear();
        }

        private Material GetMaterial()
        {
            if (_material != null)
            {
                return _material;
            }
            // Returns the cached material or builds one from the first available candidate. When
            // none is found it returns null, and the next call searches again.
            foreach (string shaderName in ShaderCandidates)
            {
                Shader shader = Shader.Find(shaderName);
                if (shader == null)
                {
                    continue;
                }
                _material = new Material(shader);
                Plugin.Log.LogDebug("Overlay shader: " + shaderName);
                return _material;
            }
            if (!_warnedShader)
            {
                _warnedShader = true;
                Plugin.Log.LogWarning("No overlay shader found; lines may render incorrectly.");
            }
            return null;
        }

        /// <summary>
        /// Creates renderers until the pool holds index + 1 entries, then returns pool[index]. New
        /// renderers draw in world space facing the camera and neither cast nor receive shadows.
        /// loop closes rings, and end caps are added only to open lines.
        /// </summary>
        private LineRenderer Get(List<LineRenderer> pool, int index, string prefix, bool loop)
        {
            while (pool.Count <= index)
            {
                // The name is the prefix plus the pool position, for example "ring_3".
                GameObject obj = new GameObject(prefix + "_" + pool.Count);
                // Dereferences _root, so EnsureRoot must have run first.
                obj.transform.SetParent(_root.transform, false);
                LineRenderer lr = obj.AddComponent<LineRenderer>();
                lr.useWorldSpace = true;
                lr.loop = loop;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.alignment = LineAlignment.View;
                lr.numCapVertices = loop ? 0 : 2;
                lr.numCornerVertices = 2;
                Material mat = GetMaterial();
                if (mat != null)
                {
                    lr.material = mat;
                }
                pool.Add(lr);
            }
            return pool[index];
        }
    }
}
