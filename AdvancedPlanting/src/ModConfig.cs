/*
 * Binds every setting of the mod to a BepInEx ConfigFile in one constructor and keeps the returned
 * ConfigEntry objects in public fields, which the rest of the mod reads through their Value. The
 * entries fall into three sections, and the numeric prefixes on the section names set the order in
 * which the sections appear in the file. Entries bound with an AcceptableValueRange are held to
 * that range. The others take whatever value the file holds.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace AdvancedPlanting
{
    /// <summary>
    /// Single place with all settings.
    /// Edit the generated .cfg file in BepInEx/config, valid ranges end up clamped there.
    /// </summary>
    public sealed class ModConfig
    {
        /// <summary>
        /// Key bindings. For the finish, fill and clear keys, KeyCode.None turns the action off.
        /// </summary>
        public ConfigEntry<KeyCode> WheelKey;
        public ConfigEntry<KeyCode> FinishKey;
        public ConfigEntry<KeyCode> FillKey;
        public ConfigEntry<KeyCode> ClearKey;
        public ConfigEntry<bool> RowsOnMouseWheel;

        public ConfigEntry<bool> EnabledByDefault;
        /// <summary>
        /// Spacing, distance and size limits for figures. Most of them are clamped by the ranges
        /// given in the constructor.
        /// </summary>
        public ConfigEntry<float> DefaultSpacingFactor;
        public ConfigEntry<float> MinDistanceMargin;
        /// <summary>
        /// Even at the top of their ranges these two limit a figure to 2000 plants and 500 m.
        /// </summary>
        public ConfigEntry<int> MaxPlants;
        public ConfigEntry<float> MaxFigureSize;
        public ConfigEntry<bool> RandomRotation;
        public ConfigEntry<float> WarpScale;
        /// <summary>
        /// RevalidateInterval has no AcceptableValueRange, unlike the settings around it, so any
        /// float written in the file reaches the code as it is.
        /// </summary>
        public ConfigEntry<float> RevalidateInterval;
        public ConfigEntry<float> SnapRadius;
        public ConfigEntry<float> AutoContinueInterval;

        public ConfigEntry<bool> ShowHud;
        /// <summary>
        /// Pixel offsets with no range, so a value beyond the screen edge is kept as written.
        /// </summary>
        public ConfigEntry<int> HudX;
        public ConfigEntry<int> HudY;

        public ConfigEntry<bool> ShowCurve;
        public ConfigEntry<bool> ShowGrowRadius;
        /// <summary>
        /// CurveWidth has no range either. The two colour defaults are partly transparent, with
        /// alpha 0.8 and 0.9.
        /// </summary>
        public ConfigEntry<float> CurveWidth;
        public ConfigEntry<Color> CurveColor;
        public ConfigEntry<Color> ControlPointColor;

        /// <summary>
        /// Each Bind pairs a section, a key and a default. The default is written only when the key
        /// is not in the file yet; otherwise the stored value is loaded.
        /// </summary>
        public ModConfig(ConfigFile file)
        {
            WheelKey = file.Bind("0. Keys", "PlantingWheel", KeyCode.B,
                "Opens the planting wheel while a seed is selected in build mode. Press again or hold and release to choose. B is unused by the game.");
            FinishKey = file.Bind("0. Keys", "FinishFigure", KeyCode.Z,
                "Finishes a curve or closes a shape (same as clicking its last or first point). None to disable.");
            FillKey = file.Bind("0. Keys", "ToggleFill", KeyCode.G,
                "Turns filling of circles and shapes on or off. The radial-menu key does nothing in build mode, so G is free there. None to disable.");
            ClearKey = file.Bind("0. Keys", "ClearFigure", KeyCode.Backspace,
                "Removes the whole figure. None to disable.");
            RowsOnMouseWheel = file.Bind("0. Keys", "RowsOnMouseWheel", true,
                "In figure mode the mouse wheel changes the number of rows instead of rotating (plants get a random rotation anyway).");

            EnabledByDefault = file.Bind("1. Behaviour", "EnabledByDefault", true,
                "Start in figure mode. Switch to ordinary planting from the planting wheel.");
            // Following the descriptions, a plant with a 0.5 m grow radius starts at 0.5 × 2.0 =
            // 1.0 m spacing and stays at least 0.5 + 0.35 = 0.85 m from its neighbours.
            DefaultSpacingFactor = file.Bind("1. Behaviour", "DefaultSpacingFactor", 2.0f,
                new ConfigDescription("Initial spacing = plant grow radius × this factor.", new AcceptableValueRange<float>(1f, 6f)));
            MinDistanceMargin = file.Bind("1. Behaviour", "MinDistanceMargin", 0.35f,
                new ConfigDescription("Minimum distance between plants = grow radius + this margin. Jitter never goes below it.", new AcceptableValueRange<float>(0f, 2f)));
            MaxPlants = file.Bind("1. Behaviour", "MaxPlants", 300,
                new ConfigDescription("Hard cap on plants per figure, protects frame rate and the server.", new AcceptableValueRange<int>(10, 2000)));
            MaxFigureSize = file.Bind("1. Behaviour", "MaxFigureSize", 80f,
                new ConfigDescription("Largest figure in meters (longer side; diameter for a circle). Bigger figures are not previewed or planted, so a stray click far away cannot freeze the game.", new AcceptableValueRange<float>(10f, 500f)));
            RandomRotation = file.Bind("1. Behaviour", "RandomRotation", true,
                "Give every plant a random yaw instead of the cursor rotation.");
            WarpScale = file.Bind("1. Behaviour", "WarpScale", 6.0f,
                new ConfigDescription("Size in meters of the slow waves that bend whole rows when jitter is on.", new AcceptableValueRange<float>(1f, 30f)));
            RevalidateInterval = file.Bind("1. Behaviour", "RevalidateInterval", 0.5f,
                "Seconds between re-checks of ground validity for the preview.");
            // A distance in meters. With the default 0.8, a click 0.5 m from the last point of a
            // curve finishes it.
            SnapRadius = file.Bind("1. Behaviour", "SnapRadius", 0.8f,
                new ConfigDescription("Click this close to the last point to finish a curve, or to the first point to close a shape.", new AcceptableValueRange<float>(0.2f, 3f)));
            // With the default of 0.6 s between plants, auto-continue puts down at most about 100
            // plants per minute.
            AutoContinueInterval = file.Bind("1. Behaviour", "AutoContinueInterval", 0.6f,
                new ConfigDescription("Seconds between plants when auto-continue is on.", new AcceptableValueRange<float>(0.2f, 5f)));

            ShowHud = file.Bind("2. Display", "ShowHud", true,
                "Show the status panel while a seed is selected in figure mode.");
            HudX = file.Bind("2. Display", "HudX", 20, "Panel X position in pixels from the left.");
            HudY = file.Bind("2. Display", "HudY", 200, "Panel Y position in pixels from the top.");

            ShowCurve = file.Bind("2. Display", "ShowCurve", true,
                "Draw the guide path and rows as lines.");
            ShowGrowRadius = file.Bind("2. Display", "ShowGrowRadius", true,
                "Draw each plant's grow radius as a ring on the ground.");
            CurveWidth = file.Bind("2. Display", "CurveWidth", 0.08f, "Line width in meters.");
            CurveColor = file.Bind("2. Display", "CurveColor", new Color(0.3f, 0.9f, 0.4f, 0.8f), "Row line colour.");
            ControlPointColor = file.Bind("2. Display", "ControlPointColor", new Color(1f, 0.85f, 0.2f, 0.9f), "Control point marker colour.");
        }
    }
}
