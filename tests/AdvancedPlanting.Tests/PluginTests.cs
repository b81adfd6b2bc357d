/*
 * Drives the plug-in end to end through a GameSession, which takes the text commands a user would
 * type (aim, click, key, pick, scroll, wait, show, world and others). It writes messages and
 * on-demand state dumps into a StringWriter. Each test plays one whole session through Play or
 * PlayIn and then searches the captured text for messages, HUD texts and the counts that show and
 * world print. With joins command arrays, so a shared prelude such as DrawLine can be followed by
 * steps for one test. Tests that write a config or translation file remove it in a finally block,
 * so the next session starts from defaults.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using GameHost;
using Xunit;

// The plug-in tests share one process with the game's statics and Harmony's patches, so every
// test runs alone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdvancedPlanting.Tests
{
    /// <summary>The plug-in's jobs, played through the game program with the commands a user types.</summary>
    public class PluginTests
    {
        // The carrot's grow radius is 0.5 m, so its default spacing is 1 m: a 4 m line holds 5.
        private static readonly string[] DrawLine = { "aim 0 2", "click", "aim 4 2", "click" };

        private static string Play(params string[] commands)
        {
            // Most tests run in English, so the message texts they search for are the English
            // ones.
            return PlayIn("English", commands);
        }

        private static string PlayIn(string language, params string[] commands)
        {
            // The text is read only after the using block ends, so it also holds whatever the
            // session writes while being disposed.
            var output = new StringWriter();
            using (var game = new GameSession(output, language))
            {
                foreach (string command in commands)
                {
                    game.Execute(command);
                }
            }
            return output.ToString();
        }

        private static string[] With(string[] first, params string[] then)
        {
            // Builds a new array with first followed by then. The shared DrawLine array is never
            // modified, so other tests see it unchanged.
            var all = new string[first.Length + then.Length];
            first.CopyTo(all, 0);
            then.CopyTo(all, first.Length);
            return all;
        }

        [Fact]
        public void LoadWritesTheConfigReadsItBackClampedAndLogsTheLoadLine()
        {
            // Deleting the config first makes the load write a fresh one from the defaults.
            string config = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", "ralrovan.AdvancedPlanting.cfg");
            File.Delete(config);
            try
            {
                // Playing no commands still loads the plug-in, so the load line appears.
                Assert.Contains("[Info   :AdvancedPlanting] AdvancedPlanting 0.4.3 by ralrovan loaded.", Play());
                string written = File.ReadAllText(config);
                Assert.Contains("PlantingWheel = B", written);
                Assert.Contains("Largest figure in meters", written);

                // 5 is below the setting's range and is read back as its least value, 10.
                File.WriteAllText(config, written.Replace("MaxFigureSize = 80", "MaxFigureSize = 5"));
                // A 12 m line now exceeds the 10 m floor and is refused with the clamped limit
                // shown.
                Assert.Contains("[Center] Figure too large: 12 m (limit 10 m).", Play("aim 0 0", "click", "aim 12 0", "click"));
            }
            finally
            {
                // Removed even on failure, so later sessions load the default size limit.
                File.Delete(config);
            }
        }

        [Fact]
        public void DrawsEachModeAndRefusesBadClicks()
        {
            // The first click hits no ground. The next line spans -40 to 45, which is 85 m against
            // the 80 m default. The third figure ends on Z. Each later block clears with
            // Backspace, opens the wheel with B and picks a mode before clicking. Curve finishes
            // on a repeat click at (3,3), and Shape finishes by clicking its first corner again.
            string output = Play(
                "aim 100 100", "click",                                   // no ground
                "aim -40 0", "click", "aim 45 0", "click",                // too large
                "aim 4 0", "click", "aim 6 3", "click", "key Z",          // the curve ends on the finish key
                "key Backspace", "key B", "pick Line", "aim 0 0", "click", "aim 3 0", "click",
                "key Backspace", "key B", "pick Arc", "click", "aim 1 1", "click", "aim 2 0", "click",
                "key Backspace", "key B", "pick Circle", "click", "aim 0 2", "click",
                "key Backspace", "key B", "pick Curve", "click", "aim 3 3", "click", "click",
                "key Backspace", "key B", "pick Shape", "aim 0 0", "click", "aim 4 0", "click", "aim 4 4", "click",
                "aim 0 0", "click");

            Assert.Contains("[Center] Aim at the ground.", output);
            Assert.Contains("[Center] Figure too large: 85 m (limit 80 m).", output);
            // Two curves were finished, one by the Z key and one by the repeat click, so exactly
            // two Curve ready messages appear.
            Assert.Equal(2, Regex.Matches(output, @"\[Center\] Curve ready").Count);
            Assert.Contains("[Center] Line ready", output);
            Assert.Contains("[Center] Arc ready", output);
            Assert.Contains("[Center] Circle ready", output);
            Assert.Contains("[Center] Shape ready", output);
        }

        [Fact]
        public void DoubleClickAddsNoPoint()
        {
            // A curve of two points would be ready on a click at its last point; one point is not.
            string output = Play("aim 0 0", "click", "click", "click", "aim 0 0", "key Z");

            // Both repeat clicks at (0,0) were dropped, leaving one point, so neither they nor Z
            // make a curve ready.
            Assert.DoesNotContain("ready", output);
        }

        [Fact]
        public void PreviewShowsGhostsLinesMarkersRingsAndSpotStatus()
        {
            // Only one point is placed. The line to the aimed point is still previewed: 5 m at 1 m
            // spacing gives six spots.
            string output = Play("key B", "pick Line", "aim 17 2", "click", "aim 22 2", "show");

            // Six rings match the six spots, but only the four plantable spots get ghosts. The
            // single point marker is the one placed click.
            Assert.Contains("ghosts: 4 (0 red), row lines: 1, point markers: 1, rings: 6", output);
            Assert.Contains("4 to plant", output);
            Assert.Contains("2 blocked (ground not cultivated)", output);
        }

        [Fact]
        public void PlantsTheFinishedFigureInOneClickPayingPerPlant()
        {
            string output = Play(With(DrawLine, "click", "click", "world", "show"));

            Assert.Contains("[TopLeft] Planted 5.", output);
            Assert.Contains("[Center] Figure complete: 5 planted.", output);
            Assert.Contains("plants: 5 (0, 2) (1, 2) (2, 2) (3, 2) (4, 2)", output);
            // Each plant costs one seed and 5 stamina, so 20 seeds and 100 stamina drop to 15 and
            // 75 after five plants.
            Assert.Contains("seeds: 15, stamina: 75/100", output);
            // The figure is cleared: the next click starts a new one.
            Assert.Contains("point markers: 0", output);
        }

        [Fact]
        public void AutoContinuePlantsOnePerIntervalWhileTheFigureLasts()
        {
            // The toggle is pressed in the settings window and the window closed before drawing.
            // The click after DrawLine readies the curve, and no further click is given.
            string output = Play(With(new[] { "key B", "pick Settings", "press Auto-continue", "press Close" },
                With(DrawLine, "click", "wait 1", "world", "wait 3", "world")));

            // One plant after a second, not the whole figure; the rest follow one by one.
            Assert.Contains("plants: 1 (0, 2)", output);
            // The waits of 1 and 3 seconds add up to four, and by the second world dump all five
            // spots are planted.
            Assert.Contains("[Center] Figure complete: 5 planted.", output);
            Assert.Contains("plants: 5 ", output);
        }

        [Fact]
        public void MouseWheelSetsTheRows()
        {
            // Scroll 2 raises the rows from 1 to 3. Scroll -1 at the end brings them back to 2,
            // which is the last line written.
            string output = Play(With(DrawLine, "scroll 2", "click", "show", "scroll -1"));

            Assert.Contains("[TopLeft] Rows: 2", output);
            Assert.Contains("[TopLeft] Rows: 3", output);
            Assert.Contains("row lines: 3", output);
            // Three rows of five spots on the 4 m line make 15.
            Assert.Contains("text: Plant 15 ", output);
            Assert.EndsWith("[TopLeft] Rows: 2" + Environment.NewLine, output);
        }

        [Fact]
        public void FillKeyFillsAClosedShapeAndClearKeyClearsTheFigure()
        {
            // A circle of radius 3 around the origin, shown before fill, after G and after
            // Backspace.
            string output = Play("key B", "pick Circle", "aim 0 0", "click", "aim 3 0", "click", "show",
                "key G", "show", "key Backspace", "show");

            Assert.Contains("[Center] Fill on.", output);
            Assert.Contains("row lines: 1,", output);
            // Filling adds concentric inner rows, so the row-line count rises from 1 to somewhere
            // between 3 and 9.
            Assert.Matches(@"row lines: [3-9],", output);
            Assert.Contains("[Center] Figure cleared.", output);
            Assert.EndsWith("row lines: 0, point markers: 0, rings: 0" + Environment.NewLine, output);
        }

        [Fact]
        public void PlantingWheelSetsModeFillSideUndoAndSwitchesPlanting()
        {
            string output = Play("key B", "show", "key B", "show",
                "key B", "pick Circle", "aim 0 0", "click", "key B", "show", "pick Row side",
                "key B", "pick Fill", "key B", "pick Undo", "key B", "show", "pick Settings", "show", "press Close", "wait",
                "key B", "pick Ordinary", "key B", "pick Figure planting");
            // Splitting on each show's ghost line cuts the output into pieces between consecutive
            // dumps. The assertions on shows[k] read the wheel state at that point in the session.
            string[] shows = output.Split("ghosts:");

            // With no figure yet the wheel lists modes such as Line and Shape. It offers no Fill
            // or Undo because there is nothing to fill or undo.
            Assert.Contains("wheel: Line (Figure mode)", shows[0]);
            Assert.Contains("wheel: Shape (Figure mode)", shows[0]);
            Assert.DoesNotContain("wheel: Fill", shows[0]);
            Assert.DoesNotContain("wheel: Undo", shows[0]);
            // The key again closes the wheel.
            Assert.DoesNotContain("wheel:", shows[1]);
            // After one circle point the wheel offers Fill, the row side and Undo. The default
            // side is both.
            Assert.Contains("wheel: Fill (off)", shows[2]);
            Assert.Contains("wheel: Row side: both sides", shows[2]);
            Assert.Contains("wheel: Undo last point", shows[2]);
            Assert.Contains("[Center] Fill on.", shows[3]);
            // A filled circle has no row side, and with its point undone nothing is left to undo.
            Assert.Contains("wheel: Fill (on)", shows[3]);
            Assert.DoesNotContain("wheel: Row side", shows[3]);
            Assert.DoesNotContain("wheel: Undo", shows[3]);
            Assert.Contains("text: Planting settings", shows[4]);
            Assert.Contains("[Center] Ordinary planting on.", output);
            Assert.Contains("[Center] Figure planting on.", output);
            Assert.DoesNotContain("No wheel entry", output);

            // Releasing the held key after the hold delay uses the pointed entry and closes the
            // wheel; a quick release leaves it open and the mode as it was.
            string held = Play("hold B", "point Arc", "wait 0.5", "release B", "wait 0.3", "show");
            Assert.Contains("<b>Arc</b>", held);
            Assert.DoesNotContain("wheel:", held);
            // Released at once, the wheel stays open with Arc pointed but not chosen.
            string quick = Play("hold B", "point Arc", "release B", "wait 0.3", "show");
            Assert.Contains("wheel: Arc", quick);
            Assert.DoesNotContain("<b>Arc</b>", quick);
        }

        [Fact]
        public void SettingsWindowChangesTheFigureAndBlocksGameInput()
        {
            // Arc then Line leaves the mode on Line. The click while the window is open must not
            // plant. The window is shut once with Close and once with Escape.
            string output = Play(With(DrawLine, "click", "key B", "pick Settings",
                "press Arc", "press Line", "slide Spacing 2", "slide Rows 2", "press Right", "slide Jitter 0.5",
                "slide Thinning 0.3", "press Reshuffle", "click", "show", "press Close", "show",
                "key B", "pick Settings", "key Escape", "show"));

            Assert.Contains("text: 2.00 m", output);
            Assert.Contains("text: 30 %", output);
            // The click while the window was open planted nothing.
            Assert.DoesNotContain("Planted", output);
            string[] shows = output.Split("ghosts:");
            Assert.Contains("text: Planting settings", shows[0]);
            // Six matches three spots per 4 m row at 2 m spacing, times two rows.
            Assert.Contains("6 to plant, 0 planted, 0 blocked | Seeds: 6 needed, 20 on hand.", shows[0]);
            // Both Close and Escape shut the window, so neither later dump shows its title.
            Assert.DoesNotContain("Planting settings", shows[1]);
            Assert.DoesNotContain("Planting settings", shows[2]);
            Assert.Contains("row lines: 2", output);
            Assert.Contains("<b>Line</b>", shows[2]);
        }

        [Fact]
        public void StatusPanelAndKeyHintsShowTheFigure()
        {
            // A single click leaves the default Curve mode asking for its second point. The short
            // wait lets the status texts update before show.
            string output = Play("aim 0 2", "click", "wait 0.2", "show");

            Assert.Contains("text: <color=#FFC97A><b>Curve</b></color>  <color=#C9B48F>Carrot sapling</color>", output);
            Assert.Contains("text: Place point 2 <mspace=0.6em> Mouse 1</mspace>", output);
            Assert.Contains("text: Rows: 1 <mspace=0.6em> Mouse wheel</mspace>", output);
            Assert.Contains("text: Planting wheel <mspace=0.6em> B</mspace>", output);
        }

        [Fact]
        public void OrdinaryPlantingLeavesTheGameAlone()
        {
            // In ordinary mode the click plants one plant at the aim and the wheel does not change
            // rows. No figure preview is drawn.
            string output = Play("key B", "pick Ordinary", "aim 0 2", "click", "scroll 1", "show", "world");

            Assert.Contains("ghosts: 0 (0 red), row lines: 0, point markers: 0, rings: 0", output);
            Assert.Contains("plants: 1 (0, 2)", output);
            // The game's own planting used one of the 20 seeds.
            Assert.Contains("seeds: 19,", output);
            Assert.DoesNotContain("Rows:", output);
        }

        [Fact]
        public void MessagesComeFromTheEnglishTable()
        {
            Assert.Contains("[Center] Curve ready. Click to plant.", Play(With(DrawLine, "click")));
        }

        [Fact]
        public void ATranslationFileBesideThePluginOverridesItsLanguage()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Translations");
            Directory.CreateDirectory(folder);
            // The file overrides only the ready message, with a comment line at its top.
            File.WriteAllText(Path.Combine(folder, "German.txt"), "# Test\nmsg.ready = {0} fertig.\n");
            try
            {
                string german = PlayIn("German", With(DrawLine, "click"));
                Assert.Contains("[Center] Curve fertig.", german);
                // A key the file leaves out falls back to English.
                Assert.Contains("text: Planting wheel", PlayIn("German", "show"));
                // An English session in the same process is unaffected by the German file.
                Assert.Contains("[Center] Curve ready.", Play(With(DrawLine, "click")));
            }
            finally
            {
                // Deleted even on failure, so later sessions find no translation folder.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SpotsAreBlockedOffTheCultivatedGroundOffTheGroundAndBesideAPlant()
        {
            // Three rows to the right of a line along the ground's edge: two of them are off the ground.
            string outside = Play("key B", "pick Line", "aim 63.9 -5", "click", "aim 63.9 5", "click",
                "key B", "pick Row side", "key B", "pick Row side", "scroll 2", "wait 0.5", "show");
            Assert.Contains("0 to plant</color>   <color=#FF8C78>33 blocked (no ground)", outside);

            // An ordinary plant at (2,2) sits 0.3 m from the line's spot at (2,2.3). That spot is
            // blocked for lack of space, leaving four of the five.
            string crowded = Play("key B", "pick Ordinary", "aim 2 2", "click", "key B", "pick Figure",
                "key B", "pick Line", "aim 0 2.3", "click", "aim 4 2.3", "click", "show");
            Assert.Contains("4 to plant", crowded);
            Assert.Contains("1 blocked (no space)", crowded);
        }

        [Fact]
        public void PlantingStopsWhenTheSeedsRunOut()
        {
            string output = Play(With(DrawLine, "seeds 3", "click", "click", "world"));

            // Carriage returns are stripped so the two-line message matches with either line
            // ending. Three seeds plant three of the five spots and leave two.
            Assert.Contains("[TopLeft] Planted 3.\n2 left. Out of seeds.", output.Replace("\r", ""));
            Assert.Contains("seeds: 0", output);
        }

        [Fact]
        public void AFilledShapeIgnoresTheMouseWheel()
        {
            // After G fills the circle, scrolling must not print a row count.
            string output = Play("key B", "pick Circle", "aim 0 0", "click", "aim 3 0", "click", "key G", "scroll 2", "world");

            Assert.DoesNotContain("Rows:", output);
        }
    }
}
