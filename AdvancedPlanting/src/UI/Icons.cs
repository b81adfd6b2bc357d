using System;
using System.Threading;
using AdvancedPlanting.Core;
using UnityEngine;

namespace AdvancedPlanting.UI;

/// <summary>
/// The five path modes' icons, drawn in code like the window's art: each icon is its mode's own
/// curve, built by <see cref="CurveBuilder"/> from a few fixed clicks and stroked in gold on a
/// transparent square.
/// </summary>
internal static class Icons
{
    private const int Size = 64;
    // Half the stroke width in pixels.
    private const float Stroke = 2.5f;

    private static readonly PathMode[] Modes = { PathMode.Segment, PathMode.Arc, PathMode.Circle, PathMode.Spline, PathMode.Contour };

    // Clicks in pixels of the icon square, one set per mode in the order of Modes.
    private static readonly Vec2[][] Clicks =
    {
        new[] { new Vec2(10, 54), new Vec2(54, 10) },
        new[] { new Vec2(8, 46), new Vec2(32, 14), new Vec2(56, 46) },
        new[] { new Vec2(32, 32), new Vec2(54, 32) },
        new[] { new Vec2(8, 44), new Vec2(24, 16), new Vec2(40, 48), new Vec2(56, 20) },
        new[] { new Vec2(12, 14), new Vec2(50, 10), new Vec2(54, 48), new Vec2(14, 52) },
    };

    private static readonly UiArt.Image?[] Raw = new UiArt.Image?[Modes.Length];
    private static readonly Sprite[] Sprites = new Sprite[Modes.Length];
    private static readonly object RawLock = new();

    private static Thread _worker;

    public static Sprite Line => Get(0);
    public static Sprite Arc => Get(1);
    public static Sprite Circle => Get(2);
    public static Sprite Curve => Get(3);
    public static Sprite Shape => Get(4);

    /// <summary>Renders the icons' pixels on a background thread, as UiKit does for its art.</summary>
    public static void Prewarm()
    {
        if (_worker != null) return;
        _worker = new Thread(() =>
        {
            for (int i = 0; i < Modes.Length; i++)
            {
                try
                {
                    UiArt.Image image = Render(i);
                    lock (RawLock) Raw[i] ??= image;
                }
                catch (Exception e) { Plugin.Log.LogWarning($"Icon {Modes[i]} failed: {e.Message}"); }
            }
        }) { IsBackground = true, Name = "AdvancedPlanting icons", Priority = ThreadPriority.BelowNormal };
        _worker.Start();
    }

    /// <summary>
    /// Turns at most one rendered icon a frame into a sprite, so the texture uploads are spread
    /// over frames; an icon whose pixels are not ready yet is left for a later frame.
    /// </summary>
    public static void UploadStep()
    {
        for (int i = 0; i < Modes.Length; i++)
        {
            if (Sprites[i] != null) continue;
            lock (RawLock)
            {
                if (Raw[i] == null) return;
            }
            Get(i);
            return;
        }
    }

    private static Sprite Get(int i)
    {
        // A sprite whose Unity object was destroyed compares equal to null and is made again.
        if (Sprites[i] != null) return Sprites[i];
        UiArt.Image image;
        lock (RawLock)
        {
            // Asked before the worker got to it, the icon is rendered here on the calling thread.
            Raw[i] ??= Render(i);
            image = Raw[i].Value;
        }
        Sprites[i] = UiKit.ToSprite(image);
        return Sprites[i];
    }

    private static UiArt.Image Render(int i)
    {
        Polyline curve = CurveBuilder.Build(Modes[i], Clicks[i], 0.5f);
        float[] px = new float[Size * Size * 4];
        for (int y = 0; y < Size; y++)
        {
            for (int x = 0; x < Size; x++)
            {
                float a = UiArt.Cov(Stroke - curve.DistanceTo(new Vec2(x + 0.5f, y + 0.5f)));
                if (a <= 0) continue;
                UiArt.Put(px, Size, x, y, UiArt.Gold, a);
            }
        }
        return new UiArt.Image { Name = "icon_" + Modes[i], Width = Size, Height = Size, Rgba = UiArt.ToBytes(px) };
    }
}
