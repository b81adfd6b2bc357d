// Stand-in for the game program: builds a small world (flat ground, cultivated in the middle, the
// player in build mode with a cultivator and carrot seeds, the HUD), loads the plug-in as the mod
// loader does, runs frames, and turns typed commands into the player's input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valheim.UI;
using Object = UnityEngine.Object;

namespace GameHost
{
    /// <summary>
    /// One game, from the world's start to its end; <see cref="Execute"/> takes one typed command,
    /// and everything the game and the plug-in print goes to the output given.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        private const float FrameTime = 1f / 30f;
        private const string SeedName = "$item_carrotseeds";

        private readonly TextWriter _console;
        private readonly HashSet<GameObject> _before;
        private Player _player;
        private ItemDrop _seeds;
        private GameObject _pluginHost;

        public GameSession(TextWriter output, string language = "English")
        {
            _console = Console.Out;
            // The game and the plug-in print their messages and log lines to the console.
            Console.SetOut(output);
            // The radial menu's data lives for the whole process, as the game's assets do, so it is
            // made before the objects that the end of this game destroys are counted.
            _ = RadialData.SO;
            _before = new HashSet<GameObject>(Resources.FindObjectsOfTypeAll<GameObject>());
            Localization.instance.m_language = language;
            BuildWorld();
            LoadPlugin();
            Frame();
        }

        private void BuildWorld()
        {
            new GameObject("Game").AddComponent<Game>();
            new GameObject("ZoneSystem").AddComponent<ZoneSystem>();

            // Flat ground from -64 to 64 on X and Z with its top at height 0, cultivated from -20
            // to 20, all Meadows.
            var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("terrain") };
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(128f, 1f, 128f);
            Heightmap heightmap = ground.AddComponent<Heightmap>();
            heightmap.m_width = 128f;
            heightmap.m_biome = Heightmap.Biome.Meadows;
            heightmap.m_cultivatedHalfSize = 20f;

            // Prefabs are inactive: they are copied into the world, not part of it.
            var seedItem = new GameObject("CarrotSeeds");
            seedItem.SetActive(false);
            _seeds = seedItem.AddComponent<ItemDrop>();
            _seeds.m_itemData.m_shared.m_name = SeedName;

            var carrot = new GameObject("sapling_carrot") { layer = LayerMask.NameToLayer("piece") };
            carrot.SetActive(false);
            Piece piece = carrot.AddComponent<Piece>();
            piece.m_name = "$piece_sapling_carrot";
            piece.m_resources = new[] { new Piece.Requirement { m_resItem = _seeds, m_amount = 1 } };
            Plant plant = carrot.AddComponent<Plant>();
            plant.m_growRadius = 0.5f;
            plant.m_needCultivatedGround = true;
            plant.m_biome = Heightmap.Biome.Meadows;
            carrot.AddComponent<SphereCollider>().radius = 0.2f;

            var playerObject = new GameObject("Player");
            _player = playerObject.AddComponent<Player>();
            playerObject.AddComponent<PlayerController>();
            _player.m_buildPieces = new PieceTable { m_selectedPiece = piece, m_skill = Skills.SkillType.Farming };
            var cultivator = new ItemDrop.ItemData { m_durability = 100f };
            cultivator.m_shared.m_name = "$item_cultivator";
            cultivator.m_shared.m_useDurability = true;
            cultivator.m_shared.m_attack.m_attackStamina = 5f;
            _player.m_rightItem = cultivator;
            SetSeeds(20);

            var gui = new GameObject("GUI");
            gui.AddComponent<Canvas>();
            Hud hud = Child(gui, "Hud").AddComponent<Hud>();
            hud.m_radialMenu = Child(hud.gameObject, "RadialMenu").AddComponent<RadialBase>();
            KeyHints hints = Child(gui, "KeyHints").AddComponent<KeyHints>();
            hints.m_buildHints = Child(hints.gameObject, "BuildHints");
            Text(hints.m_buildHints, "Place");
            Text(hints.m_buildHints, "$KEY_Attack");
            Text(hints.m_buildHints, "Rotate");
            hints.m_buildRotateKey = Text(hints.m_buildHints, "Mouse wheel");
            InventoryGui inventory = Child(gui, "InventoryGui").AddComponent<InventoryGui>();
            inventory.m_recipeName = Text(inventory.gameObject, "");
            new GameObject("GameCamera").AddComponent<GameCamera>();
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static TMP_Text Text(GameObject parent, string text)
        {
            TextMeshProUGUI label = Child(parent, "Text").AddComponent<TextMeshProUGUI>();
            label.text = Localization.instance.Localize(text);
            return label;
        }

        /// <summary>
        /// As the mod loader does: the plug-in's assembly is loaded by name, its [BepInPlugin] class
        /// found and added to a GameObject, so the engine calls its Awake.
        /// </summary>
        private void LoadPlugin()
        {
            Assembly assembly = Assembly.Load("AdvancedPlanting");
            Type pluginType = assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            _pluginHost = new GameObject("BepInEx_Manager");
            _pluginHost.AddComponent(pluginType);
        }

        private void Frame()
        {
            Time.deltaTime = FrameTime;
            // The engine's order: every active behaviour's Update, then every LateUpdate.
            RunAll("Update");
            RunAll("LateUpdate");
            ZInput.EndFrame();
            Time.frameCount++;
            Time.time += FrameTime;
            Time.unscaledTime += FrameTime;
        }

        private static void RunAll(string method)
        {
            foreach (MonoBehaviour behaviour in Resources.FindObjectsOfTypeAll<MonoBehaviour>())
            {
                // Destroying is immediate here, so a behaviour destroyed earlier this frame is skipped.
                if (behaviour == null || !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                MethodInfo call = behaviour.GetType().GetMethod(method,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                try
                {
                    call?.Invoke(behaviour, null);
                }
                catch (TargetInvocationException e)
                {
                    // As the engine does, an exception is logged and the frame goes on.
                    Console.Out.WriteLine("[Exception] " + e.InnerException);
                }
            }
        }

        /// <summary>Runs one typed command; each runs at least one frame.</summary>
        public void Execute(string line)
        {
            int comment = line.IndexOf('#');
            string[] words = (comment >= 0 ? line.Substring(0, comment) : line)
                .Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string text = string.Join(" ", words.Skip(1));
            float[] numbers = words.Skip(1).Select(Number).ToArray();
            switch (words[0])
            {
                case "aim" when numbers.Length == 2 && !numbers.Any(float.IsNaN):
                    _player.m_aimPoint = new Vector3(numbers[0], 0f, numbers[1]);
                    break;
                case "click":
                    ZInput.PressButton("Attack");
                    break;
                case "key" when Enum.TryParse(text, true, out KeyCode key):
                    // Pressed for one frame and released on the next.
                    ZInput.PressKey(key);
                    Frame();
                    ZInput.ReleaseKey(key);
                    break;
                case "hold" when Enum.TryParse(text, true, out KeyCode key):
                    // Kept down until release; nothing here asks whether a key is down, so the
                    // press and the release are all there is to send.
                    ZInput.PressKey(key);
                    break;
                case "release" when Enum.TryParse(text, true, out KeyCode key):
                    ZInput.ReleaseKey(key);
                    break;
                case "scroll" when numbers.Length == 1 && !float.IsNaN(numbers[0]):
                    // One frame a step; a step is a tenth, the wheel's notch.
                    for (int i = 1; i < Math.Abs(numbers[0]); i++)
                    {
                        ZInput.Scroll(0.1f * Math.Sign(numbers[0]));
                        Frame();
                    }
                    ZInput.Scroll(0.1f * Math.Sign(numbers[0]));
                    break;
                case "wait" when numbers.Length == 0 || numbers.Length == 1 && !float.IsNaN(numbers[0]):
                    for (float waited = FrameTime; numbers.Length == 1 && waited < numbers[0]; waited += FrameTime)
                    {
                        Frame();
                    }
                    break;
                case "pick":
                    Pick(text);
                    break;
                case "point":
                    Point(text);
                    break;
                case "press":
                    Press(text);
                    break;
                case "slide" when numbers.Length >= 2 && !float.IsNaN(numbers[numbers.Length - 1]):
                    Slide(string.Join(" ", words.Skip(1).Take(words.Length - 2)), numbers[numbers.Length - 1]);
                    break;
                case "seeds" when numbers.Length == 1 && numbers[0] >= 0:
                    SetSeeds((int)numbers[0]);
                    break;
                case "show":
                    Frame();
                    Show();
                    return;
                case "world":
                    Frame();
                    PrintWorld();
                    return;
                case "aim": case "key": case "hold": case "release": case "scroll": case "wait": case "slide": case "seeds":
                    Console.Out.WriteLine("Bad value: " + line.Trim());
                    break;
                default:
                    Console.Out.WriteLine("Unknown command: " + words[0]);
                    break;
            }
            Frame();
        }

        private static float Number(string word)
        {
            return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : float.NaN;
        }

        private void Pick(string name)
        {
            RadialMenuElement entry = WheelEntry(name);
            if (entry != null)
            {
                Hud.instance.m_radialMenu.Choose(entry);
            }
        }

        /// <summary>Points at an entry as the mouse would, without clicking.</summary>
        private static void Point(string name)
        {
            RadialMenuElement entry = WheelEntry(name);
            if (entry != null)
            {
                Hud.instance.m_radialMenu.Pointed = entry;
            }
        }

        private static RadialMenuElement WheelEntry(string name)
        {
            RadialBase radial = Hud.instance.m_radialMenu;
            RadialMenuElement entry = radial.IsOpen ? radial.Elements.FirstOrDefault(e => Contains(e.Name, name)) : null;
            if (entry == null)
            {
                Console.Out.WriteLine("No wheel entry: " + name);
            }
            return entry;
        }

        private static void Press(string label)
        {
            Selectable control = Resources.FindObjectsOfTypeAll<Selectable>()
                .FirstOrDefault(c => (c is Button || c is Toggle) && c.isActiveAndEnabled && Labelled(c.gameObject, label));
            switch (control)
            {
                case Button button:
                    button.onClick.Invoke();
                    break;
                case Toggle toggle:
                    toggle.isOn = !toggle.isOn;
                    break;
                default:
                    Console.Out.WriteLine("No button: " + label);
                    break;
            }
        }

        private static void Slide(string label, float value)
        {
            // A slider's label stands beside it, in its row.
            Slider slider = Resources.FindObjectsOfTypeAll<Slider>()
                .FirstOrDefault(s => s.isActiveAndEnabled && Labelled(s.transform.parent.gameObject, label));
            if (slider == null)
            {
                Console.Out.WriteLine("No slider: " + label);
                return;
            }
            slider.value = value;
        }

        private static bool Labelled(GameObject control, string label)
        {
            return control.GetComponentsInChildren<TMP_Text>().Any(t => Contains(t.text, label));
        }

        private static bool Contains(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void SetSeeds(int count)
        {
            Inventory inventory = _player.GetInventory();
            inventory.RemoveItem(SeedName, inventory.CountItems(SeedName));
            if (count > 0)
            {
                inventory.AddItem(new ItemDrop.ItemData { m_shared = _seeds.m_itemData.m_shared, m_stack = count });
            }
        }

        /// <summary>What the screen shows: its texts, the wheel's entries and the preview's parts.</summary>
        private static void Show()
        {
            foreach (TMP_Text text in Resources.FindObjectsOfTypeAll<TMP_Text>())
            {
                if (text.isActiveAndEnabled && !string.IsNullOrWhiteSpace(text.text))
                {
                    Console.Out.WriteLine("text: " + text.text.Replace("\n", " | "));
                }
            }
            RadialBase radial = Hud.instance.m_radialMenu;
            foreach (RadialMenuElement entry in radial.IsOpen ? radial.Elements : new List<RadialMenuElement>())
            {
                Console.Out.WriteLine("wheel: " + entry.Name + (string.IsNullOrEmpty(entry.SubTitle) ? "" : " (" + entry.SubTitle + ")"));
            }
            List<GameObject> ghosts = Resources.FindObjectsOfTypeAll<GameObject>()
                .Where(g => g.activeInHierarchy && g.name.StartsWith("AdvancedPlantingGhost_")).ToList();
            int red = ghosts.Count(g => MaterialMan.instance.m_overrides.TryGetValue(g, out var values) && values.Count > 0);
            List<LineRenderer> lines = Resources.FindObjectsOfTypeAll<LineRenderer>()
                .Where(l => l.enabled && l.gameObject.activeInHierarchy).ToList();
            Console.Out.WriteLine($"ghosts: {ghosts.Count} ({red} red), row lines: {lines.Count(l => l.name.StartsWith("row_"))}, " +
                                  $"point markers: {lines.Count(l => l.name.StartsWith("cp_"))}, rings: {lines.Count(l => l.name.StartsWith("ring_"))}");
        }

        private void PrintWorld()
        {
            List<Plant> plants = Resources.FindObjectsOfTypeAll<Plant>()
                .Where(p => p.gameObject.activeInHierarchy && p.gameObject != _player.m_placementGhost).ToList();
            Console.Out.WriteLine($"plants: {plants.Count}" + string.Concat(plants.Select(p =>
                string.Format(CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##})", p.transform.position.x, p.transform.position.z))));
            Console.Out.WriteLine($"seeds: {_player.GetInventory().CountItems(SeedName)}, " +
                                  $"stamina: {_player.GetStamina().ToString("0", CultureInfo.InvariantCulture)}/{_player.GetMaxStamina().ToString("0", CultureInfo.InvariantCulture)}");
        }

        /// <summary>The end of the game: the plug-in goes first (its OnDestroy unpatches), then the world.</summary>
        public void Dispose()
        {
            Object.Destroy(_pluginHost);
            foreach (GameObject root in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                if (root != null && root.transform.parent == null && !_before.Contains(root))
                {
                    Object.Destroy(root);
                }
            }
            Console.SetOut(_console);
        }
    }
}
