/*
 * Builds the mod's uGUI elements in code. UiArt turns each art name into an RGBA image. Prewarm
 * renders the images ahead of time on a background thread, and Sprite renders any missing one on
 * demand. Both store images in a cache guarded by RawLock. Sprite then uploads each image once as
 * a texture and keeps the resulting sprite per name. The element factories share the same steps:
 * every element starts from Rect, Image and Text. Button, Toggle and Slider build on those, adding
 * Layout, Row or Column for sizing. Text styling depends on a font that is looked up from the
 * game's live UI on first use.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AdvancedPlanting.UI;

/// <summary>
/// Small building blocks for the mod's uGUI assemblies.
///
/// Sprites are rendered from the mod's own UI art and cached, TextMeshPro uses the game's serif font,
/// and interactive assemblies are tiles that carry an optional icon with its label under it.
/// </summary>
internal static class UiKit
{
    // Text palette for the menu art.
    public static readonly Color Cream = new Color32(241, 230, 208, 255);
    public static readonly Color Muted = new Color32(201, 180, 143, 255);
    public static readonly Color GoldText = new Color32(255, 201, 122, 255);
    public static readonly Color SelectedText = new Color32(255, 226, 176, 255);
    public static readonly Color Good = new Color32(150, 220, 140, 255);
    public static readonly Color Bad = new Color32(255, 140, 120, 255);

    /// <summary>
    /// Built sprites keyed by art name. This cache has no lock, so Sprite is only for the thread
    /// that creates Unity objects. A sprite that Unity has destroyed compares equal to null and is
    /// rebuilt.
    /// </summary>
    private static readonly Dictionary<string, Sprite> Sprites = new();
    /// <summary>
    /// Rendered images shared between the prewarm thread and Sprite. Every read and write holds
    /// RawLock.
    /// </summary>
    private static readonly Dictionary<string, UiArt.Image> Raw = new();
    private static readonly object RawLock = new();

    /// <summary>
    /// Stays set once started, even after the thread finishes, so Prewarm starts at most one
    /// thread.
    /// </summary>
    private static Thread _worker;

    /// <summary>
    /// Renders every piece of UI art on a background thread, so the sprites built later find their
    /// pixels ready.
    /// </summary>
    public static void Prewarm()
    {
        if (_worker != null) return;
        _worker = new Thread(() =>
        {
            foreach (string name in UiArt.Names)
            {
                // Each name has its own try, so one failing piece of art is logged and the rest
                // still render. A failed name stays out of Raw, and Sprite renders it again on
                // demand, where a second failure reaches the caller.
                try
                {
                    UiArt.Image image = UiArt.Render(name);
                    // If Sprite already rendered this name, this replaces the Raw entry. A sprite
                    // built from the earlier image stays cached.
                    lock (RawLock) Raw[name] = image;
                }
                catch (Exception e) { Plugin.Log.LogWarning($"UI art {name} failed: {e.Message}"); }
            }
        }) { IsBackground = true, Name = "AdvancedPlanting UI art", Priority = ThreadPriority.BelowNormal };
        // A background thread does not keep the process alive at shutdown. The lower priority lets
        // the game's own threads come first.
        _worker.Start();
    }

    /// <summary>Returns a cached sprite, built once from the UI art shapes at their final resolution.</summary>
    public static Sprite Sprite(string name)
    {
        if (Sprites.TryGetValue(name, out Sprite cached) && cached != null) return cached;

        UiArt.Image img;
        lock (RawLock)
        {
            // A name the worker has not reached yet is rendered while holding the lock, so the
            // worker waits on its next store until this finishes.
            if (!Raw.TryGetValue(name, out img)) { img = UiArt.Render(name); Raw[name] = img; }
        }
        // The texture upload happens outside the lock, so the worker is not held up by it.
        Sprite sprite = ToSprite(img);
        Sprites[name] = sprite;
        return sprite;
    }

    /// <summary>Uploads rendered art as a texture and wraps it in a sprite with the art's nine-slice border.</summary>
    public static Sprite ToSprite(UiArt.Image img)
    {
        // The art rows run top-down while Unity textures run bottom-up, so the rows are flipped.
        var pixels = new Color32[img.Width * img.Height];
        // For a 2×2 image, source row 0 (bytes 0–7) fills pixels 2–3 and source row 1 (bytes 8–15)
        // fills pixels 0–1.
        for (int row = 0; row < img.Height; row++)
        {
            // src counts bytes at 4 per RGBA pixel; dst counts whole pixels.
            int src = row * img.Width * 4;
            int dst = (img.Height - 1 - row) * img.Width;
            for (int col = 0; col < img.Width; col++, src += 4)
                pixels[dst + col] = new Color32(img.Rgba[src], img.Rgba[src + 1], img.Rgba[src + 2], img.Rgba[src + 3]);
        }

        var tex = new Texture2D(img.Width, img.Height, TextureFormat.RGBA32, false) { name = "AdvancedPlanting_ui_" + img.Name };
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;
        tex.SetPixels32(pixels);
        // The second argument discards the CPU copy after upload, so the texture's pixels cannot
        // be read back afterwards.
        tex.Apply(false, true);

        // Sprite.Create takes its border in left, bottom, right, top order, which differs from the
        // art's field order.
        var border = new Vector4(img.BorderL, img.BorderB, img.BorderR, img.BorderT);
        // Centre pivot, 100 pixels per unit and a full-rect mesh. Sliced images need the full quad
        // rather than a tight mesh.
        Sprite sprite = UnityEngine.Sprite.Create(tex, new Rect(0, 0, img.Width, img.Height), new Vector2(0.5f, 0.5f), 100f,
            0, SpriteMeshType.FullRect, border);
        sprite.name = tex.name;
        return sprite;
    }

    /// <summary>
    /// Prefers the game's own TMP font (the serif one its menus use) and, where there is a bold cut of
    /// it, uses the bold cut; otherwise the text is set bold.
    /// </summary>
    public static void ApplyFont(TMP_Text t)
    {
        // _fontResolved is set only once a source text exists. Until the game's UI exists, every
        // call tries again, and the text keeps TMP's default font.
        if (!_fontResolved) ResolveFont();
        if (_font != null)
        {
            t.font = _font;
            if (_fontMaterial != null) t.fontSharedMaterial = _fontMaterial;
        }
        // The bold style is added whenever the chosen font is not a bold cut, including when no
        // font was found.
        if (!_fontIsBold) t.fontStyle |= FontStyles.Bold;
    }

    private static TMP_FontAsset _font;
    private static Material _fontMaterial;
    private static bool _fontIsBold;
    private static bool _fontResolved;

    private static void ResolveFont()
    {
        // Prefers the inventory recipe name and falls back to the build-rotate key hint.
        TMP_Text src = InventoryGui.instance != null ? InventoryGui.instance.m_recipeName : null;
        if (src == null && KeyHints.instance != null) src = KeyHints.instance.m_buildRotateKey;
        if (src == null) return;
        _fontResolved = true;
        _font = src.font;
        _fontMaterial = src.fontSharedMaterial;

        // The first loaded font asset whose name has "averia" and "bold" but not "italic" replaces
        // the source font. If none matches, the source's font and material stay.
        foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
        {
            string n = f.name.ToLowerInvariant();
            if (!n.Contains("averia") || !n.Contains("bold") || n.Contains("italic")) continue;
            _font = f;
            _fontMaterial = f.material;
            break;
        }
        // Whether the font is bold is judged only from its name.
        _fontIsBold = _font != null && _font.name.ToLowerInvariant().Contains("bold");
        Plugin.Log.LogInfo("UI font: " + (_font != null ? _font.name : "TMP default") + (_fontIsBold ? "" : " (bold style)"));
    }

    // ---- element factories ---------------------------------------------------------------

    public static RectTransform Rect(string name, Transform parent)
    {
        // SetParent with false keeps the new object's local values instead of preserving its world
        // position.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    public static Image Image(Transform parent, string sprite, string name = "Image")
    {
        Image img = Rect(name, parent).gameObject.AddComponent<Image>();
        img.sprite = Sprite(sprite);
        // Art with a nine-slice border draws sliced so it stretches without distorting its edges.
        // Borderless art draws simple.
        img.type = img.sprite.border != Vector4.zero ? UnityEngine.UI.Image.Type.Sliced : UnityEngine.UI.Image.Type.Simple;
        img.color = Color.white;
        return img;
    }

    public static TextMeshProUGUI Text(Transform parent, float size, Color color, bool bold = false,
        TextAlignmentOptions align = TextAlignmentOptions.Left, bool wrap = true)
    {
        TextMeshProUGUI t = Rect("Text", parent).gameObject.AddComponent<TextMeshProUGUI>();
        // The style is set before ApplyFont because ApplyFont ORs bold onto it; setting it
        // afterwards would undo that.
        t.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
        ApplyFont(t);
        t.fontSize = size;
        t.color = color;
        t.alignment = align;
        t.textWrappingMode = wrap ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        // Labels do not catch raycasts, so clicks pass through to the tile or row underneath.
        t.raycastTarget = false;
        t.richText = true;
        return t;
    }

    public static LayoutElement Layout(Component c, float minHeight = -1f, float preferredWidth = -1f,
        float flexibleWidth = -1f, float preferredHeight = -1f)
    {
        // An existing LayoutElement is reused. Unity treats -1 as "unset" for each of these
        // values.
        LayoutElement le = c.GetComponent<LayoutElement>() ?? c.gameObject.AddComponent<LayoutElement>();
        le.minHeight = minHeight;
        le.preferredWidth = preferredWidth;
        le.flexibleWidth = flexibleWidth;
        le.preferredHeight = preferredHeight;
        return le;
    }

    public static HorizontalLayoutGroup Row(Transform parent, float spacing, TextAnchor align = TextAnchor.MiddleLeft)
    {
        HorizontalLayoutGroup g = Rect("Row", parent).gameObject.AddComponent<HorizontalLayoutGroup>();
        g.spacing = spacing;
        g.childAlignment = align;
        g.childControlWidth = g.childControlHeight = true;
        g.childForceExpandWidth = false;
        g.childForceExpandHeight = false;
        return g;
    }

    public static VerticalLayoutGroup Column(RectTransform rt, float spacing, RectOffset padding)
    {
        VerticalLayoutGroup g = rt.gameObject.AddComponent<VerticalLayoutGroup>();
        g.spacing = spacing;
        g.padding = padding;
        g.childControlWidth = g.childControlHeight = true;
        // Unlike Row, a column stretches children to its full width; Button turns this off for its
        // tiles.
        g.childForceExpandWidth = true;
        g.childForceExpandHeight = false;
        return g;
    }

    /// <summary>
    /// A tile that carries an optional icon with its label under it. The highlight and pressed states
    /// are carried by sprite swaps between the button art.
    /// </summary>
    public static Button Button(Transform parent, out TextMeshProUGUI label, Action onClick, float fontSize = 17f,
        Sprite icon = null)
    {
        Image bg = Image(parent, "button", "Button");
        Button b = bg.gameObject.AddComponent<Button>();
        b.targetGraphic = bg;
        b.transition = Selectable.Transition.SpriteSwap;
        b.spriteState = new SpriteState
        {
            highlightedSprite = Sprite("button_hover"),
            selectedSprite = Sprite("button"),    // replaced by SetSelected when a tab is current
            pressedSprite = Sprite("button_pressed"),
            disabledSprite = Sprite("button"),
        };
        Navigation navigation = b.navigation;
        // Without navigation, arrow keys and gamepad input do not move the selection between
        // widgets.
        navigation.mode = Navigation.Mode.None;
        b.navigation = navigation;
        // The callback is invoked through a lambda, so a null onClick throws only when the tile is
        // clicked.
        b.onClick.AddListener(() => onClick());

        // The icon + label are laid out as one block and kept vertically centred, so a tile reads
        // as an icon with its name under it.
        VerticalLayoutGroup col = Column((RectTransform)bg.transform, 2f,
            new RectOffset(8, 8, icon != null ? 8 : 6, 6));
        col.childAlignment = TextAnchor.MiddleCenter;
        col.childForceExpandWidth = false;

        if (icon != null)
        {
            Image img = Rect("Icon", bg.transform).gameObject.AddComponent<Image>();
            img.sprite = icon;
            img.preserveAspect = true;
            img.raycastTarget = false;
            // The icon is held at 40×40 through its minimum height and its preferred width and
            // height.
            Layout(img, 40f, 40f, -1f, 40f);
        }
        label = Text(bg.transform, fontSize, Cream, align: TextAlignmentOptions.Center, wrap: false);
        return b;
    }

    /// <summary>
    /// Switches a tab tile between its current and idle states - the background, highlighted and
    /// selected sprites swap to the selected art, and the label takes the selected colour while its
    /// tab is current.
    /// </summary>
    public static void SetSelected(Button b, TextMeshProUGUI label, bool selected)
    {
        // The cast relies on the background Image that Button set as the target graphic.
        var bg = (Image)b.targetGraphic;
        Sprite art = Sprite(selected ? "button_selected" : "button");
        // Assigning only on change means repeated calls with the same state write nothing.
        if (bg.sprite != art) bg.sprite = art;

        SpriteState state = b.spriteState;
        Sprite hover = Sprite(selected ? "button_selected" : "button_hover");
        // The highlighted sprite tells which state is applied, and the selected sprite is switched
        // together with it.
        if (state.highlightedSprite != hover)
        {
            state.highlightedSprite = hover;
            state.selectedSprite = art;
            b.spriteState = state;
        }
        Color text = selected ? SelectedText : Cream;
        if (label.color != text) label.color = text;
    }

    public static Toggle Toggle(Transform parent, out TextMeshProUGUI label, Action<bool> onChange)
    {
        HorizontalLayoutGroup row = Row(parent, 10f);
        Image box = Image(row.transform, "check_box", "Box");
        Layout(box, 26f, 26f, 0f, 26f);
        Image mark = Image(box.transform, "check_mark", "Mark");
        mark.rectTransform.anchorMin = Vector2.zero;
        mark.rectTransform.anchorMax = Vector2.one;
        mark.rectTransform.offsetMin = mark.rectTransform.offsetMax = Vector2.zero;
        mark.raycastTarget = false;

        // The toggle sits on the row, not the box, so clicking the label also flips it.
        Toggle t = row.gameObject.AddComponent<Toggle>();
        t.targetGraphic = box;
        t.graphic = mark;
        t.transition = Selectable.Transition.ColorTint;
        ColorBlock cb = t.colors;
        // Channels above 1 brighten the box's tint on hover; the pressed colour darkens it.
        cb.highlightedColor = new Color(1.15f, 1.10f, 1.00f, 1f);
        cb.pressedColor = new Color(0.85f, 0.80f, 0.75f, 1f);
        t.colors = cb;
        Navigation navigation = t.navigation;
        navigation.mode = Navigation.Mode.None;
        t.navigation = navigation;
        t.onValueChanged.AddListener(v => onChange(v));

        label = Text(row.transform, 18f, Cream, align: TextAlignmentOptions.Left, wrap: false);
        // The fully transparent Image gives the whole row a surface for raycasts to hit.
        row.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
        return t;
    }

    public static Slider Slider(Transform parent, Action<float> onChange)
    {
        RectTransform root = Rect("Slider", parent);
        // The slider has a fixed height of 26 and takes up spare width in its row.
        Layout(root, 26f, flexibleWidth: 1f, preferredHeight: 26f);
        var slider = root.gameObject.AddComponent<Slider>();

        Image track = Image(root, "track", "Track");
        // The track and fill area are inset 7 units from the top and bottom, so they run thinner
        // than the knob.
        Stretch(track.rectTransform, 0f, 7f, 0f, 7f);
        RectTransform fillArea = Rect("FillArea", root);
        Stretch(fillArea, 0f, 7f, 0f, 7f);
        Image fill = Image(fillArea, "track_fill", "Fill");
        fill.rectTransform.anchorMin = Vector2.zero;
        // The fill is anchored at the left edge. The slider moves its right anchor with the value.
        fill.rectTransform.anchorMax = new Vector2(0f, 1f);
        fill.rectTransform.offsetMin = fill.rectTransform.offsetMax = Vector2.zero;

        RectTransform handleArea = Rect("HandleArea", root);
        // The 11-unit side insets keep the knob's travel inside the track ends.
        Stretch(handleArea, 11f, 0f, 11f, 0f);
        Image knob = Image(handleArea, "knob", "Knob");
        // The slider sets the handle's anchors, so a height of 0 here stretches the knob to the
        // handle area's full height at 26 wide.
        knob.rectTransform.sizeDelta = new Vector2(26f, 0f);

        slider.fillRect = fill.rectTransform;
        slider.handleRect = knob.rectTransform;
        slider.targetGraphic = knob;
        slider.direction = UnityEngine.UI.Slider.Direction.LeftToRight;
        slider.transition = Selectable.Transition.ColorTint;
        ColorBlock cb = slider.colors;
        cb.highlightedColor = new Color(1.12f, 1.08f, 1.0f, 1f);
        slider.colors = cb;
        Navigation navigation = slider.navigation;
        navigation.mode = Navigation.Mode.None;
        slider.navigation = navigation;
        slider.onValueChanged.AddListener(v => onChange(v));
        return slider;
    }

    public static void Divider(Transform parent)
    {
        Image d = Image(parent, "divider", "Divider");
        d.raycastTarget = false;
        // The divider is 16 units tall and fills the available width.
        Layout(d, 16f, -1f, 1f, 16f);
    }

    public static void Space(Transform parent, float height)
    {
        RectTransform rt = Rect("Space", parent);
        Layout(rt, height, -1f, -1f, height);
    }

    public static void Stretch(RectTransform rt, float left, float bottom, float right, float top)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(left, bottom);
        // offsetMax is negated so that positive arguments inset the rect. For example, Stretch(rt,
        // 0, 7, 0, 7) gives offsetMin (0, 7) and offsetMax (0, -7), which is 7 units in from both
        // the top and the bottom.
        rt.offsetMax = new Vector2(-right, -top);
    }
}
