/*
 * Builds a settings panel once, on first open, on the game's UI canvas, and keeps its controls in
 * step with the plugin's figure state. Open builds the panel if there is none (showing a center
 * message and giving up if that fails), brings it to the front and syncs it; Update closes it on
 * Escape, on loss of plant context or when the root is gone, and otherwise re-syncs it every
 * frame. Clicks, toggles and slider moves reach the plugin only through Do, which drops them while
 * Sync is writing values, so pushing state into the controls never feeds back into the state.
 * Close records its frame so that input stays blocked for one more frame.
 */
using System;
using AdvancedPlanting.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AdvancedPlanting.UI
{
  /// <summary>
  /// The settings window: a panel on the game's UI canvas with the figure's path, fill, row side,
  /// spacing, rows, jitter, thinning, reshuffle and auto-continue controls, and the cost summary.
  ///
  /// Every change goes through <see cref="Plugin"/> and its <see cref="FigureState"/>.
  /// </summary>
  public sealed class SettingsWindow
  {
    private const float Width = 600f;
    /// <summary>
    /// Index order matters: the icon array in Build and the button and label arrays are matched to
    /// this list by position.
    /// </summary>
    private static readonly PathMode[] Modes = { PathMode.Segment, PathMode.Arc, PathMode.Circle, PathMode.Spline, PathMode.Contour };
    /// <summary>
    /// Matched by index to the side buttons and labels, as with Modes.
    /// </summary>
    private static readonly RowSide[] Sides = { RowSide.Both, RowSide.Left, RowSide.Right };

    private readonly Plugin _plugin;

    /// <summary>
    /// Null until Build succeeds and again after Destroy or a failed Build, so Open knows whether
    /// to build.
    /// </summary>
    private GameObject _root;
    private bool _open;
    /// <summary>
    /// Starts far enough below zero that IsBlockingInput is false before any close: on frame 0, 0
    /// &lt;= -10 + 1 is false.
    /// </summary>
    private int _closedFrame = -10;

    // Controls are built once; Sync() only updates them. Rebuilding per frame would tear down the
    // control the cursor is hovering, and its click event with it.
    private bool _syncing;
    /// <summary>
    /// Each of these is created once in Build; Sync only rewrites their text and visibility.
    /// </summary>
    private TextMeshProUGUI _title, _subtitle, _pathHeader, _sidesHeader, _noRoom, _autoDesc, _cost;
    private readonly Button[] _modeButtons = new Button[Modes.Length];
    private readonly TextMeshProUGUI[] _modeLabels = new TextMeshProUGUI[Modes.Length];
    private readonly Button[] _sideButtons = new Button[Sides.Length];
    private readonly TextMeshProUGUI[] _sideLabels = new TextMeshProUGUI[Sides.Length];
    private GameObject _fillRow, _sidesBlock, _rowsRow;
    private Toggle _fill, _auto;
    private TextMeshProUGUI _fillLabel, _autoLabel, _reshuffleLabel, _closeLabel;
    private SliderRow _spacing, _rows, _jitter, _thinning;

    public SettingsWindow(Plugin plugin)
    {
      _plugin = plugin;
    }

    public bool IsOpen => _open;

    /// <summary>
    /// True while the window is open, and for the frame after the one it closed on, so the click
    /// that closed it is not also taken as game input.
    /// </summary>
    public bool IsBlockingInput => _open || Time.frameCount <= _closedFrame + 1;

    public void Open()
    {
      if (_open) return;
      // Build leaves _root null on failure, so each later Open tries to build again.
      if (_root == null && !Build())
      {
        if (Player.m_localPlayer != null)
          Player.m_localPlayer.Message(MessageHud.MessageType.Center, Loc.T("msg.window_unavailable"));
        return;
      }
      _root.SetActive(true);
      // Moving it to the last sibling draws it above the canvas's other children.
      _root.transform.SetAsLastSibling();
      _open = true;
      // Sync before the first frame, so the panel never shows empty or stale text.
      Sync();
    }

    public void Close()
    {
      if (!_open) return;
      _open = false;
      // Feeds IsBlockingInput's one-frame grace period.
      _closedFrame = Time.frameCount;
      if (_root != null) _root.SetActive(false);
    }

    /// <summary>
    /// Unlike Close, this leaves _closedFrame as it is, so no extra blocked frame follows.
    /// </summary>
    public void Destroy()
    {
      if (_root != null) UnityEngine.Object.Destroy(_root);
      _root = null;
      _open = false;
    }

    public void Update()
    {
      if (!_open) return;
      // A root destroyed from outside, a lost plant context or Escape each close the window before
      // any sync runs.
      if (_root == null || !_plugin.HasPlantContext || ZInput.GetKeyDown(KeyCode.Escape))
      {
        Close();
        return;
      }
      // Refresh while the window is open.
      Sync();
    }

    /// <summary>Write the plugin's state into the controls without firing their change events.</summary>
    private void Sync()
    {
      FigureState s = _plugin.State;
      // Raised for the whole write so that Do ignores the change events the controls may raise;
      // the finally clears it even if a write throws, otherwise every later user change would be
      // dropped.
      _syncing = true;
      try
      {
        Set(_title, Loc.T("window.heading"));
        Set(_subtitle, _plugin.PlantDisplayName);

        Set(_pathHeader, Loc.T("window.path").ToUpperInvariant());
        for (int i = 0; i < Modes.Length; i++)
        {
          Set(_modeLabels[i], StatusPanel.ModeName(Modes[i]));
          // A mode button is marked selected only while the figure is enabled and its mode is the
          // current one, so a disabled figure shows no mode as selected.
          UiKit.SetSelected(_modeButtons[i], _modeLabels[i], s.Enabled && s.Mode == Modes[i]);
        }

        bool closed = s.IsClosedPath;
        Show(_fillRow, closed);
        _fill.SetIsOnWithoutNotify(s.Fill);
        Set(_fillLabel, Loc.T("window.fill"));

        // A filled closed path has no use for the rows-and-side controls, so they are hidden.
        bool edges = !closed || !s.Fill;
        // Example: a closed path with Fill on gives edges = false and hides both the side block
        // and the rows slider; an open path always shows them.
        Show(_sidesBlock, edges);
        Show(_rowsRow, edges);
        Set(_sidesHeader, Loc.T("window.rows_go").ToUpperInvariant());
        for (int i = 0; i < Sides.Length; i++)
        {
          // The side name depends on whether the path is closed, so the labels can change when the
          // mode changes.
          Set(_sideLabels[i], Capitalize(StatusPanel.SideName(Sides[i], closed)));
          UiKit.SetSelected(_sideButtons[i], _sideLabels[i], s.Side == Sides[i]);
        }

        float min = _plugin.MinSpacing;
        float shown = _plugin.CurrentSpacing;
        // The upper end grows with the minimum but never drops below 6: a minimum of 0.5 gives
        // max(2, 6) = 6, a minimum of 2 gives 8.
        _spacing.Set(Loc.T("window.spacing"), min, Mathf.Max(min * 4f, 6f), shown,
          Loc.T("window.unit.m", shown.ToString("0.00")));
        // Rows run from 1 to 20; the slider was built with whole numbers, so it moves in steps of
        // one.
        _rows.Set(Loc.T("window.rows"), 1f, 20f, s.Rows, s.Rows.ToString());
        _jitter.Set(Loc.T("window.jitter"), 0f, 1f, s.Jitter, s.Jitter.ToString("0.00"));
        // The readout is a percentage: a thinning of 0.35 shows as "35 %", and the slider stops at
        // 0.9.
        _thinning.Set(Loc.T("window.thinning"), 0f, 0.9f, s.Thinning, Mathf.RoundToInt(s.Thinning * 100f) + " %");
        // The note appears only when jitter is on and the plugin reports almost no room for it.
        Show(_noRoom.gameObject, s.Jitter > 0f && _plugin.JitterRoom <= 0.01f);
        Set(_noRoom, Loc.T("window.no_room"));

        Set(_reshuffleLabel, Loc.T("window.reshuffle"));
        _auto.SetIsOnWithoutNotify(s.AutoContinue);
        Set(_autoLabel, Loc.T("window.auto"));
        Set(_autoDesc, Loc.T("window.auto.desc"));
        Set(_cost, _plugin.CostSummary());

        Set(_closeLabel, Loc.T("window.close"));
      }
      finally
      {
        _syncing = false;
      }
    }

    // ----- build ------------------------------------------------------------------------------

    private bool Build()
    {
      // Any exception while building is caught so that a half-built panel is destroyed and Open
      // can report failure instead of throwing.
      try
      {
        Canvas canvas = FindCanvas();
        if (canvas == null) throw new InvalidOperationException("no game UI canvas");

        Image panelImage = UiKit.Image(canvas.rootCanvas.transform, "panel", "AdvancedPlanting_Settings");
        _root = panelImage.gameObject;
        RectTransform panel = panelImage.rectTransform;
        // Anchors and pivot all at the centre keep the panel centred on the canvas as it resizes.
        panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(0.5f, 0.5f);
        panel.sizeDelta = new Vector2(Width, 700f);
        UiKit.Column(panel, 0f, new RectOffset(30, 30, 26, 26));
        // The fitter sets the height to the column's preferred height, so the 700 above holds only
        // until the layout runs.
        _root.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        Transform page = panel;

        // Header: the heading and the plant's display name.
        _title = UiKit.Text(page, 30f, UiKit.GoldText, true, TextAlignmentOptions.Center);
        _subtitle = UiKit.Text(page, 17f, UiKit.Muted, false, TextAlignmentOptions.Center, true);
        UiKit.Space(page, 6f);
        UiKit.Divider(page);
        UiKit.Space(page, 10f);

        // One button per path mode, each with its icon.
        _pathHeader = Header(page);
        HorizontalLayoutGroup modes = UiKit.Row(page, 8f, TextAnchor.MiddleLeft);
        modes.childForceExpandWidth = true;
        // Five icons for the five modes, in the same order as Modes.
        Sprite[] icons = { Icons.Line, Icons.Arc, Icons.Circle, Icons.Curve, Icons.Shape };
        for (int i = 0; i < Modes.Length; i++)
        {
          // Copied into a loop-local so each button's lambda captures its own mode, not the loop
          // variable.
          PathMode mode = Modes[i];
          // A click first turns figure mode on, then sets the mode, so picking a mode also enables
          // the figure.
          _modeButtons[i] = UiKit.Button(modes.transform, out _modeLabels[i],
            () => Do(() => { _plugin.SetFigureMode(true); _plugin.State.SetMode(mode); }),
            15f, icons[i]);
          UiKit.Layout(_modeButtons[i], 80f, 0f, 1f, 80f);
        }

        UiKit.Space(page, 12f);

        // Only a closed path has an interior to fill.
        _fill = UiKit.Toggle(page, out _fillLabel, on => Do(() => _plugin.State.SetFill(on)));
        // The toggle's own object is what Sync shows or hides as the fill row.
        _fillRow = _fill.gameObject;
        UiKit.Space(page, 12f);

        // Which side of the path the rows go.
        RectTransform sides = UiKit.Rect("Sides", page);
        UiKit.Column(sides, 0f, new RectOffset(0, 0, 0, 12));
        // Header and side buttons share this container, so Sync hides them as one block.
        _sidesBlock = sides.gameObject;
        _sidesHeader = Header(sides);
        HorizontalLayoutGroup sideRow = UiKit.Row(sides, 8f, TextAnchor.MiddleLeft);
        sideRow.childForceExpandWidth = true;
        for (int i = 0; i < Sides.Length; i++)
        {
          // Same per-iteration copy as the mode loop.
          RowSide side = Sides[i];
          _sideButtons[i] = UiKit.Button(sideRow.transform, out _sideLabels[i],
            () => Do(() => _plugin.State.SetSide(side)), 17f, null);
          UiKit.Layout(_sideButtons[i], 40f, 0f, 1f, 40f);
        }

        UiKit.Divider(page);
        UiKit.Space(page, 8f);

        // Spacing is set through the plugin, not the figure state, as the sync reads it back from
        // the plugin too.
        _spacing = MakeSliderRow(page, v => _plugin.SetSpacing(v));
        // Rounded to an int before it reaches the state, matching the whole-number slider.
        _rows = MakeSliderRow(page, v => _plugin.State.SetRows(Mathf.RoundToInt(v)), whole: true);
        // The row's root, not the slider, is what Sync hides for a filled closed path.
        _rowsRow = _rows.Root;
        _jitter = MakeSliderRow(page, v => _plugin.State.SetJitter(v));
        _noRoom = UiKit.Text(page, 15f, UiKit.Muted, false, TextAlignmentOptions.Left, true);
        // OR-ing the flag adds italics and keeps whatever style the text already has.
        _noRoom.fontStyle |= FontStyles.Italic;
        _thinning = MakeSliderRow(page, v => _plugin.State.SetThinning(v));

        UiKit.Space(page, 6f);
        UiKit.Divider(page);
        UiKit.Space(page, 10f);

        HorizontalLayoutGroup row = UiKit.Row(page, 20f, TextAnchor.MiddleLeft);
        UiKit.Layout(UiKit.Button(row.transform, out _reshuffleLabel,
            () => Do(() => _plugin.State.RerollSeed()), 17f, null),
          40f, 230f, 0f, 40f);
        // Assigns the state's property directly rather than calling a setter method.
        _auto = UiKit.Toggle(row.transform, out _autoLabel, on => Do(() => _plugin.State.AutoContinue = on));
        UiKit.Space(page, 8f);
        _autoDesc = UiKit.Text(page, 15f, UiKit.Muted, false, TextAlignmentOptions.Left, true);

        UiKit.Space(page, 10f);

        // What this will cost.
        Image inset = UiKit.Image(page, "inset", "Cost");
        UiKit.Column(inset.rectTransform, 0f, new RectOffset(14, 14, 11, 11));
        _cost = UiKit.Text(inset.transform, 16f, UiKit.Cream, false, TextAlignmentOptions.Left, true);

        UiKit.Space(page, 14f);
        HorizontalLayoutGroup footer = UiKit.Row(page, 0f, TextAnchor.MiddleRight);
        footer.childForceExpandWidth = false;
        UiKit.Layout(UiKit.Button(footer.transform, out _closeLabel, () => Close(), 18f, null),
          42f, 170f, 0f, 42f);

        // Built hidden; Open is what activates it.
        _root.SetActive(false);
        return true;
      }
      catch (Exception e)
      {
        Plugin.Log.LogError("Could not build the settings window: " + e);
        // Removes whatever part of the panel was created before the exception.
        if (_root != null) UnityEngine.Object.Destroy(_root);
        _root = null;
        return false;
      }
    }

    private static Canvas FindCanvas()
    {
      // The inventory's canvas is tried first, then the HUD's; null from both makes Build fail.
      if (InventoryGui.instance != null)
      {
        Canvas c = InventoryGui.instance.GetComponentInParent<Canvas>();
        if (c != null) return c;
      }
      return Hud.instance != null ? Hud.instance.GetComponentInParent<Canvas>() : null;
    }

    private static TextMeshProUGUI Header(Transform parent)
    {
      TextMeshProUGUI t = UiKit.Text(parent, 14f, UiKit.Muted, true, TextAlignmentOptions.Left, true);
      t.characterSpacing = 4f;
      UiKit.Layout(t, 22f);
      return t;
    }

    /// <summary>
    /// A labelled slider: a FIXED-width label, the slider, then a FIXED-width readout — never a
    /// shared edge.
    /// </summary>
    private SliderRow MakeSliderRow(Transform parent, Action<float> onChange, bool whole = false)
    {
      HorizontalLayoutGroup row = UiKit.Row(parent, 10f, TextAnchor.MiddleLeft);
      UiKit.Layout(row, 36f);

      TextMeshProUGUI label = UiKit.Text(row.transform, 18f, UiKit.Cream, false, TextAlignmentOptions.Left, false);
      UiKit.Layout(label, -1f, 150f, 0f);

      Slider slider = UiKit.Slider(row.transform, v => Do(() => onChange(v)));
      slider.wholeNumbers = whole;

      TextMeshProUGUI value = UiKit.Text(row.transform, 18f, UiKit.GoldText, false, TextAlignmentOptions.Right, false);
      UiKit.Layout(value, -1f, 90f, 0f);

      // Root is kept so the whole row can be shown or hidden at once.
      return new SliderRow { Root = row.gameObject, Label = label, Slider = slider, Value = value };
    }

    /// <summary>Run a <em>user</em> change, ignoring the echo of a <see cref="Sync"/> in progress.</summary>
    private void Do(Action action)
    {
      // While Sync runs, the change is dropped; otherwise it runs at once.
      if (!_syncing) action();
    }

    private sealed class SliderRow
    {
      public GameObject Root;
      public TMP_Text Label, Value;
      public Slider Slider;

      public void Set(string label, float min, float max, float value, string shown)
      {
        // Label and readout go through the change-only Set, so an unchanged slider row costs no
        // text re-layout.
        SettingsWindow.Set(Label, label);
        // Range before value: a slider clamps its value to the range.
        if (!Mathf.Approximately(Slider.minValue, min)) Slider.minValue = min;
        if (!Mathf.Approximately(Slider.maxValue, max)) Slider.maxValue = max;
        // SetValueWithoutNotify does not raise the slider's change event; the approximate check
        // also skips writes when the value is already close.
        if (!Mathf.Approximately(Slider.value, value)) Slider.SetValueWithoutNotify(value);
        SettingsWindow.Set(Value, shown);
      }
    }

    private static string Capitalize(string s)
    {
      // Only the first character is upper-cased: "left" becomes "Left"; null or empty comes back
      // unchanged.
      return string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);
    }

    /// <summary>Set only when changed: leaving a 2d mesh's text alone costs far less than re-laying it out.</summary>
    private static void Set(TMP_Text t, string text)
    {
      // A null text or unchanged string is skipped.
      if (t != null && t.text != text) t.text = text;
    }

    private static void Show(GameObject go, bool on)
    {
      // Only calls SetActive when the state actually differs.
      if (go != null && go.activeSelf != on) go.SetActive(on);
    }
  }
}
