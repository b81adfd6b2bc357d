/*
 * Mirrors the figure shortcut list into the game's build key-hint panel as up to six extra
 * right-aligned rows. Update is called repeatedly with the current KeyHints. A different KeyHints
 * instance clears all cached state, and visibility is rechecked on every call. Create builds the
 * container and its rows once per owner. Row text is refreshed at most every 0.1 s through a
 * per-row cache, while PlaceAboveVanilla repositions the container on every visible call. A
 * missing template text marks creation as failed, so it is not retried until the owner changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace AdvancedPlanting.UI
{
    /// <summary>
    /// Adds the figure shortcuts to the game's build key-hint panel.
    /// 
    /// Each row copies the font, size, style and color of the vanilla rotate-key
    /// hint and is right-aligned; the rows stack upward from just above the
    /// topmost visible vanilla hint text.
    /// 
    /// Shown only while key hints are enabled, the build-hint panel is active,
    /// the figure preview wants hints and the piece selection is closed. The
    /// container is a child of that panel.
    /// </summary>
    internal sealed class BuildKeyHints
    {
        /// <summary>
        /// Fixed row count; shortcuts beyond six from CurrentHints are not shown.
        /// </summary>
        private const int MaxRows = 6;
        private const float Gap = 6f;

        private readonly List<TMP_Text> _lines = new List<TMP_Text>();
        /// <summary>
        /// Last text per row, so SetLine only assigns a label when its composed text changes.
        /// </summary>
        private readonly string[] _lastText = new string[MaxRows];
        /// <summary>
        /// KeyHints instance the container was built under; a new instance makes Update drop the
        /// old container and rows.
        /// </summary>
        private KeyHints _owner;
        private RectTransform _container;
        /// <summary>
        /// Set when Create finds no template; it blocks further Create attempts until the owner
        /// changes.
        /// </summary>
        private bool _failed;
        /// <summary>
        /// Not cleared on owner change, so the layout dump is logged at most once per instance of
        /// this class.
        /// </summary>
        private bool _loggedLayout;
        /// <summary>
        /// Reusable buffers for GetComponentsInChildren and GetWorldCorners, so no new lists or
        /// arrays are allocated on each call.
        /// </summary>
        private readonly List<TMP_Text> _vanillaTexts = new List<TMP_Text>();
        private readonly Vector3[] _corners = new Vector3[4];
        private float _nextText;

        /// <summary>
        /// True only while a container exists for the current owner and creation has not failed.
        /// </summary>
        public bool Available { get { return _container != null && !_failed; } }

        public void Update(KeyHints hints, Plugin plugin)
        {
            if (hints == null) return;
            // The cached container, rows and texts belong to the previous panel, so they are
            // cleared and creation may be retried.
            if (_owner != hints)
            {
                _owner = hints;
                _container = null;
                _lines.Clear();
                Array.Clear(_lastText, 0, _lastText.Length);
                _failed = false;
            }

            // All four conditions must hold. If any one fails, the container is only deactivated,
            // so its rows can be reused.
            bool visible = hints.m_keyHintsEnabled && hints.m_buildHints != null
                           && hints.m_buildHints.activeInHierarchy
                           && plugin.ShowsFigureHints
                           && !Hud.IsPieceSelectionVisible();
            if (!visible)
            {
                if (_container != null && _container.gameObject.activeSelf) _container.gameObject.SetActive(false);
                return;
            }
            // After a failed Create the call is skipped, so the warning is not logged every frame.
            if (_container == null && (_failed || !Create(hints))) return;
            if (!_container.gameObject.activeSelf) _container.gameObject.SetActive(true);

            if (Time.unscaledTime >= _nextText)
            {
                _nextText = Time.unscaledTime + 0.1f;
                // Rows are filled in order from CurrentHints. With four hints, rows 0 to 3 get
                // text and are shown and rows 4 and 5 are hidden; a seventh hint is cut off by the
                // break.
                int n = 0;
                foreach (KeyValuePair<string, string> h in plugin.CurrentHints())
                {
                    if (n >= _lines.Count) break;
                    SetLine(n++, h.Key, h.Value);
                }
                for (int i = 0; i < _lines.Count; i++)
                {
                    bool want = i < n;
                    if (_lines[i].gameObject.activeSelf != want) _lines[i].gameObject.SetActive(want);
                }
            }
            // Placement is not throttled, so the container follows the vanilla texts as they
            // appear, vanish or move.
            PlaceAboveVanilla(hints);
        }

        private bool Create(KeyHints hints)
        {
            TMP_Text template = hints.m_buildRotateKey;
            if (template == null)
            {
                _failed = true;
                Plugin.Log.LogWarning("Key hints: no vanilla template text; hints stay in the status panel.");
                return false;
            }

            // Dumps the vanilla panel hierarchy to the log once, for diagnosing where the rows end
            // up.
            LogLayoutOnce(hints);
            Transform parent = hints.m_buildHints.transform;

            var go = new GameObject("AdvancedPlanting_KeyHints", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // ignoreLayout stops any layout group on the vanilla panel from positioning or sizing
            // this container, leaving placement to PlaceAboveVanilla.
            var le = go.AddComponent<LayoutElement>(); le.ignoreLayout = true;
            _container = (RectTransform)go.transform;
            // Center anchors make anchoredPosition an offset from the panel's center, which
            // PlaceAboveVanilla corrects for. The bottom-right pivot makes that position the
            // corner docked above the vanilla text.
            _container.anchorMin = _container.anchorMax = new Vector2(0.5f, 0.5f);
            _container.pivot = new Vector2(1f, 0f);

            VerticalLayoutGroup vlg = go.AddComponent<VerticalLayoutGroup>();
            // Rows stack toward the bottom right and the fitter sizes the container to them, so
            // more rows grow the box upward from the docked corner.
            vlg.childAlignment = TextAnchor.LowerRight;
            vlg.childControlWidth = vlg.childControlHeight = true;
            vlg.childForceExpandWidth = vlg.childForceExpandHeight = false;
            vlg.spacing = 2f;

            ContentSizeFitter fitter = go.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            for (int i = 0; i < MaxRows; i++)
            {
                var line = new GameObject("Hint" + i, typeof(RectTransform));
                line.transform.SetParent(_container, false);
                TextMeshProUGUI t = line.AddComponent<TextMeshProUGUI>();
                // Copies the rotate-key text's look so the added rows match the vanilla hints.
                t.font = template.font;
                t.fontSharedMaterial = template.fontSharedMaterial;
                t.fontSize = template.fontSize;
                t.fontStyle = template.fontStyle;
                t.color = template.color;
                t.alignment = TextAlignmentOptions.BottomRight;
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.raycastTarget = false;
                t.richText = true;
                // Rows start hidden; Update activates only as many as there are hints.
                line.SetActive(false);
                _lines.Add(t);
            }
            return true;
        }

        /// <summary>
        /// Docks the container's bottom-right corner Gap above the topmost
        /// visible vanilla hint text, at the rightmost edge of those texts,
        /// measured in the panel's space from their world corners.
        /// </summary>
        private void PlaceAboveVanilla(KeyHints hints)
        {
            var panel = (RectTransform)_container.parent;
            // MinValue means no text has been found yet; any real corner is larger.
            float top = float.MinValue;
            float right = float.MinValue;
            _vanillaTexts.Clear();
            hints.m_buildHints.GetComponentsInChildren(false, _vanillaTexts);
            foreach (TMP_Text t in _vanillaTexts)
            {
                // The container's own rows are also under the panel and are skipped. Otherwise the
                // container would dock above itself and climb on each call. Empty texts are
                // skipped as well.
                if (t.transform.IsChildOf(_container) || string.IsNullOrEmpty(t.text)) continue;
                t.rectTransform.GetWorldCorners(_corners);
                for (int i = 0; i < 4; i++)
                {
                    // Corners are converted to the panel's local space, where the highest y and
                    // the largest x over all corners give the dock point.
                    Vector3 local = panel.InverseTransformPoint(_corners[i]);
                    if (local.y > top) top = local.y;
                    if (local.x > right) right = local.x;
                }
            }
            if (top == float.MinValue)
            {
                Rect bounds = panel.rect;
                top = bounds.yMin;             // no visible text: panel's bottom
                right = bounds.xMax;           // and its right edge
            }
            // Converts from panel-local coordinates to an offset from the center anchor. For a
            // panel rect spanning x 0..200 and y 0..100 (center 100,50), with a top of 80 and a
            // right of 190, the result is (190, 86) minus (100, 50), which is (90, 36).
            _container.anchoredPosition = new Vector2(right, top + Gap) - panel.rect.center;
        }

        private void SetLine(int index, string action, string key)
        {
            // The mspace tag gives every character of the key a fixed 0.6em advance.
            string composed = action + " <mspace=0.6em> " + key + "</mspace>";
            // Identical text is not reassigned, which avoids making TextMeshPro regenerate the
            // label.
            if (_lastText[index] == composed) return;
            _lastText[index] = composed;
            _lines[index].text = composed;
        }

        private void LogLayoutOnce(KeyHints hints)
        {
            if (_loggedLayout) return;
            _loggedLayout = true;
            var sb = new StringBuilder("Key hint layout:");
            Dump(hints.m_buildHints.transform, 0, sb);
            Plugin.Log.LogInfo(sb.ToString());
        }

        private static void Dump(Transform t, int depth, StringBuilder sb)
        {
            // Depth is capped so that five levels at most (0 to 4) are written to the log.
            if (depth > 4) return;
            sb.Append('\n').Append(' ', depth * 2).Append(t.name);
            // Marks nodes carrying a layout group and quotes any TMP text they hold.
            if (t.GetComponent<LayoutGroup>() != null) sb.Append(" [layout]");
            var txt = t.GetComponent<TMP_Text>();
            if (txt != null) sb.Append(" \"").Append(txt.text).Append('"');
            foreach (Transform c in t) Dump(c, depth + 1, sb);
        }
    }
}
