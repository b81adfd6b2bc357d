using System;
using System.Collections.Generic;
using AdvancedPlanting.Core;
using AdvancedPlanting.UI;
using UnityEngine;
using Valheim.UI;

namespace AdvancedPlanting
{
    /// <summary>
    /// The planting wheel: the game's radial menu filled with the path modes, fill, row side, undo,
    /// the settings window and the switch to ordinary planting. Every entry works through
    /// <see cref="Plugin"/> and its <see cref="FigureState"/>, and closes the wheel when chosen.
    /// </summary>
    internal sealed class PlantingWheel : IRadialConfig
    {
        private static readonly PathMode[] Modes = { PathMode.Segment, PathMode.Arc, PathMode.Circle, PathMode.Spline, PathMode.Contour };

        private readonly Plugin _plugin;

        public PlantingWheel(Plugin plugin)
        {
            _plugin = plugin;
        }

        public string LocalizedName => Loc.T("wheel.title");

        public Sprite Sprite => Icons.Curve;

        public void InitRadialConfig(RadialBase radial)
        {
            FigureState state = _plugin.State;
            var entries = new List<RadialMenuElement>();
            Sprite[] icons = { Icons.Line, Icons.Arc, Icons.Circle, Icons.Curve, Icons.Shape };
            for (int i = 0; i < Modes.Length; i++)
            {
                // Copied into a local so each entry captures its own mode.
                PathMode mode = Modes[i];
                Add(entries, StatusPanel.ModeName(mode), Loc.T("wheel.mode"), icons[i],
                    () => { _plugin.SetFigureMode(true); state.SetMode(mode); });
            }
            // Only a closed path has an interior to fill.
            if (state.IsClosedPath)
            {
                Add(entries, Loc.T("wheel.fill"), Loc.T(state.Fill ? "hint.on" : "hint.off"), null, () =>
                {
                    state.SetFill(!state.Fill);
                    Player.m_localPlayer?.Message(MessageHud.MessageType.Center,
                        Loc.T(state.Fill ? "wheel.fill.on" : "wheel.fill.off"));
                });
            }
            // A filled shape has no rows, so it has no side either.
            if (!(state.IsClosedPath && state.Fill))
            {
                Add(entries, Loc.T("wheel.side", StatusPanel.SideName(state.Side, state.IsClosedPath)), "", null,
                    state.CycleSide);
            }
            if (!state.IsEmpty)
            {
                Add(entries, Loc.T("wheel.undo"), "", null, state.RemoveLastPoint);
            }
            Add(entries, Loc.T("wheel.settings"), "", null, _plugin.Window.Open);
            Add(entries, Loc.T(state.Enabled ? "wheel.single" : "wheel.figure"), "", null,
                () => _plugin.SetFigureMode(!state.Enabled));
            radial.ConstructRadial(entries);
        }

        private static void Add(List<RadialMenuElement> entries, string name, string subTitle, Sprite icon, Action action)
        {
            RadialMenuElement element = UnityEngine.Object.Instantiate(RadialData.SO.m_elementPrefab);
            element.Name = name;
            element.SubTitle = subTitle;
            element.Description = subTitle;
            element.Icon = icon;
            element.CloseOnInteract = true;
            element.Interact = () =>
            {
                action();
                return true;
            };
            entries.Add(element);
        }
    }
}
