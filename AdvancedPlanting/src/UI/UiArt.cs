/*
 * Draws every window texture in code as RGBA bytes with nine-slice borders. Render maps a name
 * from Names to a routine; each routine visits every pixel, finds its signed distance to a shape,
 * turns that into antialiased coverage with Cov, layers palette colours with Over, Scale and Lerp,
 * and writes the result into a float buffer with Put. ToBytes then turns the buffer into bytes.
 * Pixels outside a shape are never written, so they stay at zero, fully transparent. Palette
 * entries are four-float RGBA arrays made by Hex.
 */
using System;

namespace AdvancedPlanting.UI
{
  /// <summary>
  /// The window's textures, drawn in code rather than shipped in a bundle. The palette is named
  /// here once; framed textures carry nine-slice borders so they stretch to any size.
  /// </summary>
  public static class UiArt
  {
    /// <summary>
    /// Each name here has a case in Render; any other name makes it throw.
    /// </summary>
    public static readonly string[] Names = { "panel", "inset", "button", "button_hover", "button_pressed", "button_selected", "track", "track_fill", "knob", "check_box", "check_mark", "divider" };

    public struct Image
    {
      public string Name;
      public int Width, Height;
      /// <summary>
      /// Four bytes per pixel, row by row: Width * Height * 4 in all.
      /// </summary>
      public byte[] Rgba;
      /// <summary>Nine-slice insets: corners and edges repeat, the middle stretches.</summary>
      public float BorderL, BorderB, BorderR, BorderT;
    }

    // The panel ramp — deep wood to brass.
    public static readonly float[] PanelFill = Hex("1E1712", 0.97f);
    public static readonly float[] PanelEdge = Hex("0B0806", 1f);
    public static readonly float[] Bronze = Hex("8A6A3F");
    public static readonly float[] BronzeBright = Hex("C89A5A");
    public static readonly float[] Gold = Hex("FFB347");
    public static readonly float[] InsetFill = Hex("130E0A", 0.92f);
    public static readonly float[] InsetEdge = Hex("3D3024");
    public static readonly float[] ButtonFill = Hex("2E241B");
    public static readonly float[] ButtonEdge = Hex("6B5539");
    public static readonly float[] HoverFill = Hex("3B2E22");
    public static readonly float[] HoverEdge = Hex("A27C49");
    public static readonly float[] PressedFill = Hex("22180F");
    public static readonly float[] SelectedFill = Hex("5B3C18");
    public static readonly float[] TrackFill = Hex("120D0A");
    public static readonly float[] TrackEdge = Hex("5E4A33");
    public static readonly float[] FillFrom = Hex("B97A30");
    public static readonly float[] FillTo = Hex("E8AC55");
    public static readonly float[] KnobFill = Hex("FFC97A");
    public static readonly float[] KnobEdge = Hex("3A2A18");

    /// <summary>Render the named texture at its default size.</summary>
    public static Image Render(string name)
    {
      // Sizes, radii and edge widths are fixed per name; nothing is cached, so each call draws
      // anew.
      switch (name)
      {
        case "panel": return Panel();
        // A 48-pixel box, corner radius 6, edge 2, with no inner line.
        case "inset": return Box(name, 48, 6f, 2f, InsetFill, InsetEdge, null, 0f);
        case "button": return Button(name, ButtonFill, ButtonEdge, 2f);
        case "button_hover": return Button(name, HoverFill, HoverEdge, 2f);
        case "button_pressed": return Button(name, PressedFill, Gold, 2f);
        // The selected plate uses the pressed plate's gold edge but thicker, 2.5 instead of 2.
        case "button_selected": return Button(name, SelectedFill, Gold, 2.5f);
        case "track": return Box(name, 32, 5f, 1.5f, TrackFill, TrackEdge, null, 0f);
        case "track_fill": return TrackFillArt();
        case "knob": return Knob();
        case "check_box": return Box(name, 40, 6f, 2.5f, TrackFill, Bronze, null, 0f);
        case "check_mark": return CheckMark();
        case "divider": return Divider();
        default: throw new ArgumentException("Unknown UI art " + name);
      }
    }

    // ----- panels -----------------------------------------------------------------------------

    /// <summary>The window panel: dark wood with a faint grain, darkening toward the edge, a thin
    /// bronze rule inset from the edge, and a dark lip.</summary>
    private static Image Panel()
    {
      const int n = 128;
      float[] px = new float[n * n * 4];
      for (int y = 0; y < n; y++)
      {
        for (int x = 0; x < n; x++)
        {
          // Sampled at the pixel centre, hence the half-pixel offset.
          float d = RoundRect(x + 0.5f, y + 0.5f, n, n, 12f);
          // Inside the shape d is negative and coverage is 1; on the outline d = 0 gives 0.5, an
          // antialiased edge.
          float a = Cov(-d);
          if (a <= 0) continue;

          // A brightness factor near 1: the sine term adds up to ±0.05 and Hash over 3-by-17 pixel
          // blocks adds up to ±0.015, so it stays within about 0.935 to 1.065.
          float inner = 1f + 0.05f * (float)Math.Sin(x * 0.55 + Math.Sin(y * 0.09) * 2.2) + 0.03f * Hash(x / 3, y / 17);
          float[] c = Scale(PanelFill, inner);

          // A falloff toward the edge.
          float vig = Clamp01(-d / 14f);
          // vig is 0 at the outline and reaches 1 at 14 pixels in; the weight 0.35 + 0.65 * vig
          // keeps the edge nearer a 70% darkened fill.
          c = Lerp(Scale(PanelFill, 0.7f), c, 0.35f + 0.65f * vig);
          // The bronze rule, then the dark lip.
          c = Over(c, Bronze, Cov(1.4f - Math.Abs(-d - 6f)));
          // Coverage here is Clamp01(4 + d): full within 3 pixels of the outline, gone at 4.
          c = Over(c, PanelEdge, Cov(3f + d + 0.5f));

          Put(px, n, x, y, c, a);
        }
      }
      // Borders of 24 keep the 12-pixel corners, the rule and the lip out of the stretched middle.
      return new Image { Name = "panel", Width = n, Height = n, Rgba = ToBytes(px), BorderL = 24f, BorderB = 24f, BorderR = 24f, BorderT = 24f };
    }

    /// <summary>A round-cornered box: fill, an optional inner line, then an edge.</summary>
    private static Image Box(string name, int size, float radius, float edgeWidth, float[] fill, float[] edge, float[] line, float lineInset)
    {
      float[] px = new float[size * size * 4];
      for (int y = 0; y < size; y++)
      {
        for (int x = 0; x < size; x++)
        {
          float d = RoundRect(x + 0.5f, y + 0.5f, size, size, radius);
          float a = Cov(-d);
          if (a <= 0) continue;

          float[] c = fill;
          // Drawn only when a line colour is given; full within half a pixel of lineInset inside
          // the edge.
          if (line != null) c = Over(c, line, Cov(1f - Math.Abs(-d - lineInset)));
          // Edge coverage is Clamp01(edgeWidth + 1 + d), so an edge of 2 is solid for the outer 2
          // pixels and fades out over the next.
          c = Over(c, edge, Cov(edgeWidth + d + 0.5f));
          Put(px, size, x, y, c, a);
        }
      }
      // Covers corner, edge and a little slack: for the inset box, 6 + 2 + 2 = 10.
      float border = radius + edgeWidth + 2f;
      return new Image { Name = name, Width = size, Height = size, Rgba = ToBytes(px), BorderL = border, BorderB = border, BorderR = border, BorderT = border };
    }

    /// <summary>A button plate: a shaded fill, a thin inner stroke on one half, and the edge.</summary>
    private static Image Button(string name, float[] fill, float[] edge, float edgeWidth)
    {
      const int size = 48;
      float[] px = new float[size * size * 4];
      for (int y = 0; y < size; y++)
      {
        for (int x = 0; x < size; x++)
        {
          float d = RoundRect(x + 0.5f, y + 0.5f, size, size, 7f);
          float a = Cov(-d);
          if (a <= 0) continue;

          // t runs from 0 on row 0 to 47/48 on the last row; the fill factor falls from 1.18 to
          // about 0.886 across the rows.
          float t = y / (float)size;
          float[] c = Scale(fill, 1.18f - 0.3f * t);
          // A thin, brighter stroke just inside the edge on the lit half.
          c = Over(c, Scale(edge, 1.25f), Cov(1f - Math.Abs(-d - edgeWidth - 1f)) * (t < 0.5f ? 0.35f : 0f));
          c = Over(c, edge, Cov(edgeWidth + d + 0.5f));

          Put(px, size, x, y, c, a);
        }
      }
      // For a normal plate, 7 + 2 + 2 = 11.
      float border = 7f + edgeWidth + 2f;
      return new Image { Name = name, Width = size, Height = size, Rgba = ToBytes(px), BorderL = border, BorderB = border, BorderR = border, BorderT = border };
    }

    /// <summary>The slider's filled part: gold into bronze across its height, inside a plate that matches the track's.</summary>
    private static Image TrackFillArt()
    {
      const int size = 32;
      float[] px = new float[size * size * 4];
      for (int y = 0; y < size; y++)
      {
        for (int x = 0; x < size; x++)
        {
          float a = Cov(-RoundRect(x + 0.5f, y + 0.5f, size, size, 5f));
          if (a <= 0) continue;
          float u = y / (float)size;
          // Row 0 is FillTo and the colour moves toward FillFrom as the rows go up.
          float[] c = Lerp(FillTo, FillFrom, u);
          Put(px, size, x, y, c, a);
        }
      }
      // 8 covers the 5-pixel corner radius with room to spare.
      return new Image { Name = "track_fill", Width = size, Height = size, Rgba = ToBytes(px), BorderL = 8f, BorderB = 8f, BorderR = 8f, BorderT = 8f };
    }

    /// <summary>The slider knob: a lit gold grip with a dark bevel.</summary>
    private static Image Knob()
    {
      const int size = 48;
      float[] px = new float[size * size * 4];
      for (int y = 0; y < size; y++)
      {
        for (int x = 0; x < size; x++)
        {
          float dx = x + 0.5f - size / 2f, dy = y + 0.5f - size / 2f;
          float r = (float)Math.Sqrt(dx * dx + dy * dy);
          // A disk of radius 20 about the centre, leaving a 4-pixel margin in the 48-pixel square.
          float a = Cov(size / 2f - 4f - r);
          if (a <= 0) continue;

          // t is 1 at dy = -20 and 0 at dy = +20, so the disk brightens toward low rows.
          float t = Clamp01(1f - (dy + size / 2f - 4f) / (size - 8f));
          float[] c = Scale(KnobFill, 0.85f + 0.25f * t);
          // A small highlight disk of radius 5, centred 5 pixels left and 7 rows below the centre,
          // blended at 60%.
          c = Over(c, Scale(KnobFill, 1.2f), Cov(5f - Hyp(dx + 5f, dy + 7f)) * 0.6f);
          // This works out to Clamp01(r - 16): a dark ring solid from radius 17 to the rim.
          c = Over(c, KnobEdge, Cov(3f - (size / 2f - 4f - r) + 0.5f));
          Put(px, size, x, y, c, a);
        }
      }
      // Zero borders: the knob is drawn whole and not nine-sliced.
      return new Image { Name = "knob", Width = size, Height = size, Rgba = ToBytes(px), BorderL = 0f, BorderB = 0f, BorderR = 0f, BorderT = 0f };
    }

    /// <summary>A check: two strokes, gold.</summary>
    private static Image CheckMark()
    {
      const int size = 40;
      float[] px = new float[size * size * 4];
      for (int y = 0; y < size; y++)
      {
        for (int x = 0; x < size; x++)
        {
          float a = Mark(x, y);
          if (a <= 0) continue;
          Put(px, size, x, y, Gold, a);
        }
      }
      return new Image { Name = "check_mark", Width = size, Height = size, Rgba = ToBytes(px), BorderL = 0f, BorderB = 0f, BorderR = 0f, BorderT = 0f };
    }

    /// <summary>Coverage of a two-segment check thick enough to read at 40px (~3.2px stroked).</summary>
    private static float Mark(float x, float y)
    {
      // The two strokes meet at the shared point (bx, by).
      float ax = 9f, ay = 21f, bx = 17f, by = 29f, cx = 31f, cy = 11f;
      // Distance to the nearer of the two segments, so the strokes join without a seam.
      float d = Math.Min(Seg(x + 0.5f, y + 0.5f, ax, ay, bx, by), Seg(x + 0.5f, y + 0.5f, bx, by, cx, cy));
      // Clamp01(3.7 - d): solid within 2.7 pixels of the strokes, fading to none at 3.7.
      return Cov(3.2f - d);
    }

    /// <summary>The header rule: bronze fading toward the ends, with a brighter middle tick.</summary>
    private static Image Divider()
    {
      const int width = 256, h = 16;
      float[] px = new float[width * h * 4];
      for (int y = 0; y < h; y++)
      {
        for (int x = 0; x < width; x++)
        {
          // 0 at each end and 1 from 70 pixels in, so the rule fades in from both sides.
          float fade = Clamp01(Math.Min(x + 0.5f, width - x - 0.5f) / 70f);
          // Clamp01(1.6 - |dy|): the two middle rows, at |dy| = 0.5, get full coverage; rows at
          // 1.5 get 0.1.
          float line = Cov(1.1f - Math.Abs(y + 0.5f - h / 2f)) * fade;
          float dx = x + 0.5f - width / 2f, dy = y + 0.5f - h / 2f;
          // Uses |dx| + |dy|, so the tick is a diamond about 5.5 pixels from centre to tip.
          float tick = Cov(5.5f - (Math.Abs(dx) + Math.Abs(dy)));
          float a = Math.Max(line, tick);
          if (a <= 0) continue;
          // Where the tick outweighs the line, the brighter bronze wins.
          Put(px, width, x, y, tick > line ? BronzeBright : Bronze, a);
        }
      }
      return new Image { Name = "divider", Width = width, Height = h, Rgba = ToBytes(px), BorderL = 0f, BorderB = 0f, BorderR = 0f, BorderT = 0f };
    }

    // ----- drawing ----------------------------------------------------------------------------

    internal static void Put(float[] px, int w, int x, int y, float[] c, float alpha)
    {
      // Row-major with four floats per pixel.
      int i = (y * w + x) * 4;
      px[i] = c[0]; px[i + 1] = c[1]; px[i + 2] = c[2];
      // Coverage is multiplied by the colour's own alpha, so the panel fill's 0.97 carries
      // through.
      px[i + 3] = alpha * (c.Length > 3 ? c[3] : 1f);
    }

    internal static byte[] ToBytes(float[] px)
    {
      byte[] rgba = new byte[px.Length];
      // Clamped, then rounded to the nearest step: 0.5 becomes 128 and 1 becomes 255.
      for (int i = 0; i < rgba.Length; i++) rgba[i] = (byte)(Clamp01(px[i]) * 255f + 0.5f);
      return rgba;
    }

    /// <summary>Signed distance to a rounded rectangle's outline (negative inside).</summary>
    private static float RoundRect(float x, float y, float w, float h, float r)
    {
      // dx and dy are how far the point lies beyond the straight part of each side; negative means
      // within it.
      float dx = Math.Abs(x - w * 0.5f) - (w * 0.5f - r);
      float dy = Math.Abs(y - h * 0.5f) - (h * 0.5f - r);
      // Outside a corner this is the distance to the corner arc; inside, the larger of dx and dy,
      // which is negative.
      return Hyp(Math.Max(dx, 0f), Math.Max(dy, 0f)) + Math.Min(Math.Max(dx, dy), 0f) - r;
    }

    private static float Seg(float px, float py, float ax, float ay, float bx, float by)
    {
      float abx = bx - ax, aby = by - ay;
      // t is the point's projection onto the segment, clamped so points past an end measure to
      // that end.
      float t = Clamp01(((px - ax) * abx + (py - ay) * aby) / (abx * abx + aby * aby));
      return Hyp(px - ax - abx * t, py - ay - aby * t);
    }

    /// <summary>
    /// Example: a distance 0.2 inside (signedDist 0.2) gives 0.7; 0.5 or more gives 1.
    /// </summary>
    internal static float Cov(float signedDist) { return Clamp01(signedDist + 0.5f); }
    private static float Hyp(float x, float y) { return (float)Math.Sqrt(x * x + y * y); }
    private static float Clamp01(float v) { return v < 0 ? 0 : v > 1f ? 1f : v; }

    private static float[] Over(float[] under, float[] over, float a)
    {
      // With no coverage the same array is returned rather than a new one.
      if (a <= 0) return under;
      float[] c = new float[4];
      for (int i = 0; i < 3; i++) c[i] = under[i] + (over[i] - under[i]) * a;
      // Alpha comes from the lower colour; the upper colour's alpha is ignored.
      c[3] = under.Length > 3 ? under[3] : 1f;
      return c;
    }
    private static float[] Lerp(float[] a, float[] b, float t) { return Over(a, b, Clamp01(t)); }
    private static float[] Scale(float[] c, float k)
    {
      float[] s = new float[4];
      // Each channel is clamped, so brightening never overflows past 1.
      for (int i = 0; i < 3; i++) s[i] = Clamp01(c[i] * k);
      s[3] = c.Length > 3 ? c[3] : 1f;
      return s;
    }

    /// <summary>Deterministic in the pixel, so two panels of one size are the same texture.</summary>
    private static float Hash(int x, int y)
    {
      // Mixes both coordinates into an unsigned value; the multiplications wrap freely.
      uint n = (uint)x * 374761393u + (uint)y * 668265263u;
      n = (n ^ (n >> 13)) * 1274126177u;
      n = (n ^ (n >> 16)) & 0xFFFF;
      // The low 16 bits map to a value from -0.5 to 0.5.
      return n / 65535f - 0.5f;
    }

    public static float[] Hex(string hex, float alpha = 1f)
    {
      // Three two-digit pairs read as base 16 and divided by 255, so 00 gives 0 and FF gives 1;
      // alpha is passed in and defaults to 1.
      return new[] { Convert.ToInt32(hex.Substring(0, 2), 16) / 255f, Convert.ToInt32(hex.Substring(2, 2), 16) / 255f, Convert.ToInt32(hex.Substring(4, 2), 16) / 255f, alpha };
    }
  }
}
