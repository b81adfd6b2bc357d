/*
 * Builds a rich-text status box and shows it on the game HUD canvas. The box lists the figure
 * mode, plant name, layout counts, resources and shortcut keys. Show is meant to be called
 * repeatedly: it rebuilds the text at most every TextInterval seconds into one reused
 * StringBuilder, creates the box through EnsureBuilt when it first has something to show, and
 * assigns the label only when the text has changed. Hide deactivates the box but keeps it, while
 * Destroy removes it so that a later Show builds a new one.
 */
using System.Collections.Generic;
using System.Text;
using AdvancedPlanting.Core;
using AdvancedPlanting.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace AdvancedPlanting
{
    /// <summary>
    /// Top-left status box: one stable rect, text updated only on change.
    /// </summary>
    public sealed class StatusPanel
    {
        /// <summary>
        /// Read on every Show for the visibility toggle, the screen position and the plant cap.
        /// </summary>
        private readonly ModConfig _config;

        private RectTransform _root;
        private TextMeshProUGUI _text;
        /// <summary>
        /// Last text written to the label, compared by value so an unchanged rebuild does not
        /// reassign the label.
        /// </summary>
        private string _last;
        /// <summary>
        /// Unscaled time before which Show returns early; unscaled time keeps the throttle running
        /// while game time is paused or scaled.
        /// </summary>
        private float _nextText;
        private const float TextInterval = 0.1f;
        private readonly StringBuilder _sb = new StringBuilder(512);

        public StatusPanel(ModConfig config)
        {
            _config = config;
        }

        public void Hide()
        {
            if (_root != null && _root.gameObject.activeSelf) _root.gameObject.SetActive(false);
        }

        public void Destroy()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root.gameObject);
            // Nulling the field makes EnsureBuilt create a fresh box on the next Show instead of
            // touching the destroyed one.
            _root = null;
        }

        public void Show(Plugin plugin)
        {
            if (!_config.ShowHud.Value)
            {
                Hide();
                return;
            }

            // Figures change slowly - rebuild the text at most 10x/sec.
            if (_root != null && _root.gameObject.activeSelf && Time.unscaledTime < _nextText) return;
            // The early return above only applies while the box exists and is active, so a hidden
            // box is refilled on the first call. Once text is built at time 3.00, the next rebuild
            // is allowed from 3.10.
            _nextText = Time.unscaledTime + TextInterval;

            FigureState s = plugin.State;
            LayoutService layout = plugin.Layout;
            // Setting Length to zero reuses the 512-character buffer rather than allocating a
            // builder for each rebuild.
            _sb.Length = 0;

            _sb.Append("<color=#FFC97A><b>").Append(ModeName(s.Mode)).Append("</b></color>  <color=#C9B48F>")
               .Append(plugin.PlantDisplayName).Append("</color>\n");

            // A too-large layout shows only its warning line. The counts and the resource line
            // appear only when there is at least one slot, so an empty layout adds nothing after
            // the header.
            if (layout.TooLarge)
            {
                _sb.Append("<color=#FF8C78>").Append(plugin.TooLargeText(layout.Extent)).Append("</color>\n");
            }
            else if (layout.Slots.Count > 0)
            {
                _sb.Append("<color=#96DC8C>").Append(Loc.T("panel.to_plant", layout.ValidCount)).Append("</color>");
                // The planted, blocked and cap notes share the line with the to-plant count; each
                // appears only when its count is nonzero or the layout was truncated.
                if (layout.PlantedCount > 0) _sb.Append("   <color=#C9B48F>").Append(Loc.T("panel.planted", layout.PlantedCount)).Append("</color>");
                if (layout.BlockedCount > 0)
                    _sb.Append("   <color=#FF8C78>").Append(Loc.T("panel.blocked", layout.BlockedCount, PlacementValidator.Describe(layout.TopBlockReason))).Append("</color>");
                if (layout.Truncated) _sb.Append("   <color=#FFC97A>").Append(Loc.T("panel.cap", _config.MaxPlants.Value)).Append("</color>");
                _sb.Append('\n');
                _sb.Append(plugin.ResourceLine()).Append('\n');
            }

            // The key list lives in the build hints while that panel is visible.
            if (!plugin.KeyHintsShowing)
            {
                foreach (KeyValuePair<string, string> h in plugin.CurrentHints())
                    _sb.Append(h.Key).Append("  <color=#FFC97A>").Append(h.Value).Append("</color>\n");
            }
            if (s.AutoContinue) _sb.Append("<color=#9CC8E8>").Append(Loc.T("panel.auto")).Append("</color>");

            // trim a trailing newline so the box height matches the content
            if (_sb.Length > 0 && _sb[_sb.Length - 1] == '\n') _sb.Length--;

            // When no HUD canvas can be found, EnsureBuilt fails, the box stays hidden and the
            // next Show tries again.
            if (_sb.Length == 0 || !EnsureBuilt())
            {
                Hide();
                return;
            }

            string text = _sb.ToString();
            if (text != _last)
            {
                _last = text;
                _text.text = text;
            }

            // HudY is negated because the box is anchored and pivoted at the top-left, so positive
            // config values move it right and down. The position is reapplied on each rebuild, so
            // changed config values take effect without recreating the box.
            _root.anchoredPosition = new Vector2(_config.HudX.Value, -_config.HudY.Value);
            if (!_root.gameObject.activeSelf) _root.gameObject.SetActive(true);
        }

        private bool EnsureBuilt()
        {
            // The box is built once and reused; only Destroy clears _root.
            if (_root != null) return true;
            // With no Hud instance or no canvas above it, this returns false and nothing is
            // created.
            Canvas canvas = Hud.instance != null ? Hud.instance.GetComponentInParent<Canvas>() : null;
            if (canvas == null) return false;

            // The box is attached to the topmost canvas above the HUD, not to the HUD object
            // itself.
            Image bg = UiKit.Image(canvas.rootCanvas.transform, "inset", "AdvancedPlanting_Status");
            _root = bg.rectTransform;
            _root.anchorMin = _root.anchorMax = _root.pivot = new Vector2(0f, 1f);
            // Raycasts are disabled so the box never catches UI clicks.
            bg.raycastTarget = false;

            // padded content column: background + labels share one layout
            UiKit.Column(_root, 0f, new RectOffset(14, 14, 10, 10));
            // The fitter sizes the box to the column's preferred size, so the background follows
            // the number of text lines.
            ContentSizeFitter fit = _root.gameObject.AddComponent<ContentSizeFitter>();
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            _text = UiKit.Text(_root, 17f, UiKit.Cream, false, TextAlignmentOptions.TopLeft, false);
            _text.lineSpacing = 6f;
            // The new label starts empty, so the text cached for the old one must not match it.
            _last = null;
            return true;
        }

        /// <summary>
        /// Maps each path mode to its localized label; any other value falls back to the enum name.
        /// </summary>
        public static string ModeName(PathMode mode)
        {
            switch (mode)
            {
                case PathMode.Segment: return Loc.T("mode.line");
                case PathMode.Arc: return Loc.T("mode.arc");
                case PathMode.Circle: return Loc.T("mode.circle");
                case PathMode.Spline: return Loc.T("mode.curve");
                case PathMode.Contour: return Loc.T("mode.shape");
                default: return mode.ToString();
            }
        }

        /// <summary>
        /// When closed is true, Left and Right use the inside and outside labels instead of left
        /// and right; Both is the same either way.
        /// </summary>
        public static string SideName(RowSide side, bool closed)
        {
            switch (side)
            {
                case RowSide.Both: return Loc.T("side.both");
                case RowSide.Left: return Loc.T(closed ? "side.inside" : "side.left");
                case RowSide.Right: return Loc.T(closed ? "side.outside" : "side.right");
                default: return side.ToString();
            }
        }
    }
}
