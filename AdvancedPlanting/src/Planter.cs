/*
 * Puts down several plants of one piece in a single pass. Plant collects the valid slots and sorts
 * them nearest to the player first. For each slot it checks resources, stamina and tool
 * durability, pays, and calls Player.PlacePiece, stopping at the limit or at the first check that
 * fails. The piece's place effect plays for the first plant only and is restored afterwards.
 * CanAffordOne runs the same checks for one plant without paying.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdvancedPlanting
{
    /// <summary>
    /// Commits a plan with a sequence of Player.PlacePiece calls. Every plant pays its own share
    /// of resources, stamina and tool durability; when the game already paid for the first one,
    /// that one is placed without paying again. Planting stops at the first plant that cannot be paid for.
    /// </summary>
    public static class Planter
    {
        /// <summary>
        /// Result of one Plant call. At most one flag is set, marking the check that ended the
        /// loop; none is set when the pass hit the limit, ran out of slots or stopped on an
        /// exception.
        /// </summary>
        public struct Outcome
        {
            public int Planted;
            public int Blocked;
            public bool OutOfSeeds;
            public bool OutOfStamina;
            public bool ToolBroken;
        }

        /// <param name="limit">Most plants to put down now.</param>
        public static Outcome Plant(Player player, Piece piece, List<PlantSlot> slots, bool vanillaPaysFirst, int limit, Action<Vector3> onPlanted)
        {
            Outcome outcome = new Outcome();
            ItemDrop.ItemData tool = player.GetRightItem();
            if (tool == null) return outcome;

            // Free building skips only the resource check and cost. Stamina and durability are
            // still charged.
            bool free = player.m_noPlacementCost || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey()));
            bool cheat = (player.GetInventory().ItemCheated(piece.m_resources, -1, true) || player.NoCostCheat()) && !PlayerProfile.s_bypassCheatChecks;
            float stamina = player.GetBuildStamina();

            List<int> order = new List<int>(slots.Count);
            for (int i = 0; i < slots.Count; i++)
            {
                // Slots that are neither valid nor blocked are counted nowhere.
                if (slots[i].IsValid) order.Add(i);
                else if (slots[i].IsBlocked) outcome.Blocked++;
            }
            // Closest first.
            Vector3 origin = player.transform.position;
            // Orders slots by squared horizontal distance, which ignores height and gives the same
            // order as real distance without square roots.
            order.Sort((a, b) => SqrFlat(slots[a].Position, origin).CompareTo(SqrFlat(slots[b].Position, origin)));

            EffectList placeEffect = piece.m_placeEffect;
            try
            {
                foreach (int i in order)
                {
                    if (outcome.Planted >= limit) break;
                    PlantSlot slot = slots[i];

                    // When the game has already paid for the first plant, that plant skips
                    // payment. Each later plant then needs two sets on hand but pays for only one:
                    // at one seed per plant, it needs 2 seeds and twice the build stamina, yet
                    // takes 1 seed and one stamina share.
                    if (!(vanillaPaysFirst && outcome.Planted == 0))
                    {
                        int spots = vanillaPaysFirst ? 2 : 1;
                        if (!free && !HaveResources(player, piece, spots)) { outcome.OutOfSeeds = true; break; }
                        if (!player.HaveStamina(stamina * spots)) { outcome.OutOfStamina = true; break; }
                        if (tool.m_shared.m_useDurability && tool.m_durability <= 0f) { outcome.ToolBroken = true; break; }
                        PayForPlant(player, piece, tool, free, stamina);
                    }

                    // Plants after the first get an empty effect list. The finally block puts the
                    // original list back on the piece.
                    piece.m_placeEffect = outcome.Planted == 0 ? placeEffect : EmptyEffects;
                    player.PlacePiece(piece, slot.Position, slot.Rotation, outcome.Planted == 0, cheat);
                    CountStats(piece, cheat);
                    outcome.Planted++;
                    if (onPlanted != null) onPlanted(slot.Position);
                }
            }
            catch (Exception e)
            {
                // An exception ends the pass. Plants already placed stay counted in the returned
                // outcome.
                Plugin.Log.LogError("Planting failed: " + e);
            }
            finally
            {
                piece.m_placeEffect = placeEffect;
            }
            return outcome;
        }

        private static float SqrFlat(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dz = a.z - b.z;
            return dx * dx + dz * dz;
        }

        /// <summary>Whether at least one more plant could go down right now.</summary>
        public static bool CanAffordOne(Player player, Piece piece)
        {
            ItemDrop.ItemData tool = player.GetRightItem();
            if (tool == null) return false;
            bool free = player.m_noPlacementCost || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey()));
            if (!free && !HaveResources(player, piece, 1)) return false;
            if (tool.m_shared.m_useDurability && tool.m_durability <= 0f) return false;
            return player.HaveStamina(player.GetBuildStamina());
        }

        /// <summary>
        /// Multiplies each quality-0 amount by sets and counts the inventory by item name. A null
        /// resource list, an entry without an item, or an amount of zero counts as affordable.
        /// </summary>
        private static bool HaveResources(Player player, Piece piece, int sets)
        {
            if (piece.m_resources == null) return true;
            Inventory inventory = player.GetInventory();
            for (int i = 0; i < piece.m_resources.Length; i++)
            {
                Piece.Requirement req = piece.m_resources[i];
                if (req == null || req.m_resItem == null) continue;
                int amount = req.GetAmount(0) * sets;
                if (amount <= 0) continue;
                if (inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name, -1, true) < amount) return false;
            }
            return true;
        }

        /// <summary>Takes one plant's share of resources and stamina, the same way TryPlacePiece does.</summary>
        private static void PayForPlant(Player player, Piece piece, ItemDrop.ItemData tool, bool free, float stamina)
        {
            if (!free) player.ConsumeResources(piece.m_resources, 0, -1, 1);
            player.UseStamina(stamina);

            PieceTable table = player.m_buildPieces;
            if (table != null && table.m_skill != Skills.SkillType.None)
            {
                if (table.m_skill == Skills.SkillType.Farming)
                    Game.instance.IncrementPlayerStat(PlayerStatType.SeedsSown);
                // Any build-remove debt is worked off one plant at a time before the skill rises
                // again.
                if (player.m_buildRemoveDebt > 0) player.m_buildRemoveDebt--;
                else
                {
                    player.RaiseSkill(table.m_skill);
                    if (table.m_skill == Skills.SkillType.Farming)
                        Game.instance.IncrementPlayerStat(PlayerStatType.PiecesBuilt);
                }
            }
            // Durability loss per plant, the way the game charges builders.
            if (tool.m_shared.m_useDurability) tool.m_durability -= player.GetPlaceDurability(tool) * Game.m_durabilityRate;
        }

        /// <summary>
        /// One shared empty list, swapped in for every plant after the first.
        /// </summary>
        private static readonly EffectList EmptyEffects = new EffectList();

        /// <summary>
        /// Without a Game instance nothing is counted. Otherwise the cheat flag is passed to both
        /// the global stat and the profile's per-piece count.
        /// </summary>
        private static void CountStats(Piece piece, bool cheated)
        {
            Game game = Game.instance;
            if (game == null) return;
            game.IncrementPlayerStat(PlayerStatType.Builds, 1f, cheated);
            game.GetPlayerProfile()?.IncrementStatBuildPiecePlaced(piece.m_name, 1f, cheated);
        }
    }
}
