/*
 * Decides whether a seed piece may stand at a world point by running the game's placement tests in
 * a fixed order and returning the first PointStatus that fails, or Valid when none fails. Check
 * reads pos.y for the water test, so the point should carry a ground height. TryGetGround supplies
 * that height by casting a ray straight down. The grow-space test overlaps spheres against a
 * lazily built layer mask, and Describe turns a status into player text through Loc.
 */
using UnityEngine;

namespace AdvancedPlanting
{
    /// <summary>
    /// Answers whether a piece may stand somewhere, using the same numbers the game uses when
    /// it places it - the code mirrors Player.TestPlaceGroundPiece, PrivateArea and Heightmap.
    /// </summary>
    public static class PlacementValidator
    {
        /// <summary>
        /// Layer mask of colliders that can take up a plant's space. It is built on first use, and
        /// 0 means it has not been built yet.
        /// </summary>
        private static int s_spaceMask;

        private static int SpaceMask
        {
            get
            {
                if (s_spaceMask == 0)
                    s_spaceMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid");
                return s_spaceMask;
            }
        }

        public static bool TryGetGroundHeight(float x, float z, out float height)
        {
            return TryGetGround(x, z, out height, out Vector3 _);
        }

        /// <summary>Ground height and surface normal under the plane point.</summary>
        public static bool TryGetGround(float x, float z, out float height, out Vector3 normal)
        {
            height = 0f;
            normal = Vector3.up;
            ZoneSystem zs = ZoneSystem.instance;
            if (zs == null) return false;
            // The ray starts at height 6000 and runs 10000 m, so it finds ground anywhere from
            // 6000 down to -4000. On a miss, or when ZoneSystem does not exist, the method returns
            // false with height 0 and an upward normal.
            if (Physics.Raycast(new Vector3(x, 6000f, z), Vector3.down, out RaycastHit hit, 10000f, zs.m_terrainRayMask))
            {
                height = hit.point.y;
                normal = hit.normal;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks one spot for the given piece and the plant it grows into.
        /// </summary>
        public static PointStatus Check(Vector3 pos, Piece piece, Plant plant, Player player)
        {
            // The first failing test decides the result. A warded spot under water therefore
            // reports PrivateZone, not InWater.
            if (Location.IsInsideNoBuildLocation(pos)) return PointStatus.NoBuildZone;
            if (!PrivateArea.CheckAccess(pos, 0f, false, false)) return PointStatus.PrivateZone;

            Heightmap hm = Heightmap.FindHeightmap(pos);
            // Without a heightmap, only pieces restricted to some kind of ground fail here. The
            // later tests that need hm either skip or fail on their own.
            if (hm == null && (piece.m_groundOnly || piece.m_cultivatedGroundOnly || piece.m_vegetationGroundOnly))
                return PointStatus.NoGround;

            ZoneSystem zs = ZoneSystem.instance;
            if (piece.m_noInWater && zs != null && pos.y < zs.m_waterLevel) return PointStatus.InWater;
            if ((piece.m_cultivatedGroundOnly || (plant != null && plant.m_needCultivatedGround)) &&
                (hm == null || !hm.IsCultivated(pos)))
                return PointStatus.NeedCultivated;

            Heightmap.Biome biome = hm != null ? hm.GetBiome(pos, 0.02f, false) : Heightmap.FindBiome(pos);
            if (piece.m_vegetationGroundOnly && hm != null)
            {
                float veg = hm.GetVegetationMask(pos);
                // The vegetation test is inverted in the AshLands. A mask of 0.05 passes there but
                // fails elsewhere, while 0.5 fails there and passes elsewhere.
                if (biome == Heightmap.Biome.AshLands ? veg > 0.1f : veg < 0.25f) return PointStatus.NeedDirt;
            }
            // Biomes are bit flags, so a piece allowed in several biomes passes when any one of
            // its bits matches. The plant test below works the same way.
            if (piece.m_onlyInBiome != Heightmap.Biome.None && (biome & piece.m_onlyInBiome) == 0)
                return PointStatus.WrongBiome;

            if (plant != null)
            {
                if ((biome & plant.m_biome) == 0) return PointStatus.WrongBiome;
                if (!plant.m_tolerateHeat && biome == Heightmap.Biome.AshLands && !ShieldGenerator.IsInsideShield(pos))
                    return PointStatus.TooHot;
                if (!plant.m_tolerateCold && (biome == Heightmap.Biome.DeepNorth || biome == Heightmap.Biome.Mountain) && !ShieldGenerator.IsInsideShield(pos))
                    return PointStatus.TooCold;
            }
            // This test needs both a heightmap and a player. It compares the cultivation mask at
            // the point with the player's deep-snow build height.
            if (!piece.m_allowedInDeepSnow && biome == Heightmap.Biome.DeepNorth && hm != null && player != null && hm.GetCultivationMask(pos) > player.m_deepSnowBuildHeight)
                return PointStatus.DeepSnow;
            // The grow-space test comes last, so it runs only after every zone, ground and biome
            // test has passed.
            if (plant != null && !HaveGrowSpace(pos, plant)) return PointStatus.NoSpace;
            return PointStatus.Valid;
        }

        /// <summary>The grow space test from Plant.HaveGrowSpace, against a position instead of Nearest.</summary>
        public static bool HaveGrowSpace(Vector3 pos, Plant plant)
        {
            // Any collider inside the grow radius that is not a plant blocks the spot. A plant
            // blocks only while its status is Healthy, so plants in any other state leave room.
            float radius = plant.m_growRadius;
            if (radius > 0f)
            {
                Collider[] nearby = Physics.OverlapSphere(pos, radius, SpaceMask);
                for (int i = 0; i < nearby.Length; i++)
                {
                    Plant p = nearby[i].GetComponent<Plant>();
                    // A healthy plant holds its own space.
                    if (p == null || p.GetStatus() == Plant.Status.Healthy) return false;
                }
            }
            // A separate vine radius checks only for a Vine on a collider or one of its parents. A
            // radius of 0 skips that test.
            if (plant.m_growRadiusVines > 0f)
            {
                Collider[] vines = Physics.OverlapSphere(pos, plant.m_growRadiusVines, SpaceMask);
                for (int i = 0; i < vines.Length; i++)
                {
                    if (vines[i].GetComponentInParent<Vine>() != null) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Any status without a case here comes back as its enum name, untranslated.
        /// </summary>
        public static string Describe(PointStatus status)
        {
            switch (status)
            {
                case PointStatus.Valid: return Loc.T("reason.ok");
                case PointStatus.NoGround: return Loc.T("reason.no_ground");
                case PointStatus.NoBuildZone: return Loc.T("reason.no_build");
                case PointStatus.PrivateZone: return Loc.T("reason.ward");
                case PointStatus.NeedCultivated: return Loc.T("reason.not_cultivated");
                case PointStatus.NeedDirt: return Loc.T("reason.needs_dirt");
                case PointStatus.WrongBiome: return Loc.T("reason.wrong_biome");
                case PointStatus.TooHot: return Loc.T("reason.too_hot");
                case PointStatus.TooCold: return Loc.T("reason.too_cold");
                case PointStatus.DeepSnow: return Loc.T("reason.deep_snow");
                case PointStatus.InWater: return Loc.T("reason.in_water");
                case PointStatus.NoSpace: return Loc.T("reason.no_space");
                case PointStatus.Planted: return Loc.T("reason.planted");
                case PointStatus.Pending: return Loc.T("reason.pending");
                default: return status.ToString();
            }
        }
    }
}
