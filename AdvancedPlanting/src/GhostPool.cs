/*
 * Shows preview copies of a piece prefab at the given slots and keeps one clone per slot index
 * from call to call. Clones are instantiated under an inactive staging object, so they sit in an
 * inactive hierarchy while their MonoBehaviours and colliders are removed. They are then moved,
 * still inactive, under a separate active root. Apply creates only a limited number of clones per
 * call and uses its return value to report whether every slot has a ghost yet, so the caller keeps
 * calling over several frames. A change of source prefab, detected by name, destroys all ghosts
 * and starts over. Blocked slots are tinted red through MaterialMan.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AdvancedPlanting
{
    /// <summary>
    /// Ghosts are produced by cloning the selected piece prefab exactly once per pooled
    /// index and then only moving/recoloring/hiding. Deactivated cloning parent +
    /// stripped scripts keeps the clone from running piece logic.
    /// </summary>
    public sealed class GhostPool
    {
        private readonly List<GameObject> _ghosts = new List<GameObject>();
        /// <summary>
        /// Runs parallel to _ghosts and records the tint last applied to each ghost, so MaterialMan
        /// is called only when the state flips. New ghosts start untinted (false).
        /// </summary>
        private readonly List<bool> _invalidState = new List<bool>();
        /// <summary>
        /// The source is compared by name only.
        /// </summary>
        private string _sourceName;
        private GameObject _activeRoot;
        /// <summary>
        /// Stays inactive so that Instantiate under it produces clones inside an inactive
        /// hierarchy.
        /// </summary>
        private GameObject _staging;

        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        /// <summary>
        /// Caps Instantiate calls per Apply so a large layout spreads its cloning over several
        /// frames. For example, 100 slots reach 24, 48, 72, 96 and then 100 ghosts over five calls.
        /// </summary>
        private const int MaxClonesPerCall = 24;

        /// <summary>Returns false if the pool is still catching up and the caller should retry soon.</summary>
        public bool Apply(GameObject source, List<PlantSlot> slots)
        {
            // A null source hides the existing ghosts but keeps them, and returns true because
            // there is nothing to catch up on.
            if (source == null)
            {
                HideAll();
                return true;
            }

            EnsureRoots();
            // A different prefab destroys the old ghosts and records the new name, so clones of
            // two prefabs never mix.
            if (_sourceName != source.name)
            {
                DestroyAll();
                EnsureRoots();
                _sourceName = source.name;
            }

            int budget = MaxClonesPerCall;
            // Grows toward the slot count and stops early when the budget runs out or a clone
            // fails.
            while (_ghosts.Count < slots.Count && budget-- > 0)
            {
                GameObject g = Clone(source);
                if (g == null)
                {
                    break;
                }
                _ghosts.Add(g);
                _invalidState.Add(false);
            }

            // Ghosts with a matching slot are positioned, shown and tinted. Extra ghosts are
            // hidden for later reuse, and null entries are skipped.
            for (int i = 0; i < _ghosts.Count; i++)
            {
                GameObject g = _ghosts[i];
                if (g == null)
                {
                    continue;
                }
                if (i >= slots.Count)
                {
                    if (g.activeSelf)
                    {
                        g.SetActive(false);
                    }
                    continue;
                }
                PlantSlot slot = slots[i];
                g.transform.position = slot.Position;
                g.transform.rotation = slot.Rotation;
                if (!g.activeSelf)
                {
                    g.SetActive(true);
                }
                // Only a blocked slot is red. Valid, pending and planted slots all reset the tint.
                SetInvalid(i, slot.IsBlocked);
            }
            // Stays false while cloning lags behind; for example, 30 slots leave 24 ghosts after
            // the first call.
            return _ghosts.Count >= slots.Count;
        }

        public void HideAll()
        {
            foreach (GameObject g in _ghosts)
            {
                if (g != null && g.activeSelf)
                {
                    g.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Clears the recorded source so the next Apply clones afresh. The roots remain.
        /// </summary>
        public void DestroyAll()
        {
            foreach (GameObject g in _ghosts)
            {
                if (g != null)
                {
                    Object.Destroy(g);
                }
            }
            _ghosts.Clear();
            _invalidState.Clear();
            _sourceName = null;
        }

        /// <summary>
        /// Also destroys both roots, and EnsureRoots recreates them on the next Apply.
        /// </summary>
        public void DestroyRoots()
        {
            DestroyAll();
            if (_activeRoot != null)
            {
                Object.Destroy(_activeRoot);
            }
            if (_staging != null)
            {
                Object.Destroy(_staging);
            }
            _activeRoot = null;
            _staging = null;
        }

        private void EnsureRoots()
        {
            if (_activeRoot == null)
            {
                _activeRoot = new GameObject("AdvancedPlanting_Ghosts");
                Object.DontDestroyOnLoad(_activeRoot);
            }
            if (_staging == null)
            {
                _staging = new GameObject("AdvancedPlanting_GhostStaging");
                _staging.SetActive(false);
                Object.DontDestroyOnLoad(_staging);
            }
        }

        /// <summary>
        /// index must be within _invalidState, which Apply guarantees because the list has the same
        /// length as _ghosts.
        /// </summary>
        private void SetInvalid(int index, bool invalid)
        {
            if (_invalidState[index] == invalid)
            {
                return;
            }
            _invalidState[index] = invalid;
            MaterialMan mm = MaterialMan.instance;
            if (mm == null)
            {
                return;
            }
            GameObject g = _ghosts[index];
            if (invalid)
            {
                // Overrides the colour with red and the emission with a dimmer red. ResetValue
                // below removes both overrides.
                mm.SetValue(g, ColorId, Color.red, false);
                mm.SetValue(g, EmissionId, Color.red * 0.7f, false);
            }
            else
            {
                mm.ResetValue(g, ColorId);
                mm.ResetValue(g, EmissionId);
            }
        }

        private GameObject Clone(GameObject source)
        {
            // Instantiating under the inactive staging parent keeps the clone inactive in the
            // hierarchy while its scripts and colliders are removed.
            GameObject clone = Object.Instantiate(source, _staging.transform, false);
            if (clone == null)
            {
                return null;
            }
            StripScripts(clone);
            foreach (Collider col in clone.GetComponentsInChildren<Collider>(true))
            {
                col.enabled = false;
            }
            clone.name = "AdvancedPlantingGhost_" + source.name;
            // Deactivated itself before moving under the active root, so it stays hidden until
            // Apply positions and activates it.
            clone.SetActive(false);
            clone.transform.SetParent(_activeRoot.transform, false);
            return clone;
        }

        /// <summary>
        /// Destroys the MonoBehaviours found in the clone, including those on inactive children, in
        /// up to four passes. Each pass works in reverse order and the loop stops as soon as a pass
        /// finds none. DestroyImmediate makes removals visible to the next pass's query.
        /// </summary>
        private static void StripScripts(GameObject go)
        {
            // Repeat in case a RequireComponent dependency kept a script alive in an earlier pass.
            for (int pass = 0; pass < 4; pass++)
            {
                MonoBehaviour[] scripts = go.GetComponentsInChildren<MonoBehaviour>(true);
                if (scripts.Length == 0)
                {
                    return;
                }
                for (int i = scripts.Length - 1; i >= 0; i--)
                {
                    if (scripts[i] != null)
                    {
                        Object.DestroyImmediate(scripts[i]);
                    }
                }
            }
        }
    }
}
