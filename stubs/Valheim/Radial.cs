// Stand-in for the game's radial menu: the menu, its data, its entries and the configs that fill it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Valheim.UI;

namespace Valheim.UI
{
    /// <summary>Fills a radial menu with entries when it opens.</summary>
    public interface IRadialConfig
    {
        string LocalizedName { get; }
        Sprite Sprite { get; }
        void InitRadialConfig(RadialBase radial);
    }

    /// <summary>
    /// The radial menu. Open asks a config to fill it, ConstructRadial shows the entries, and each
    /// frame GetClose decides whether it closes. With no pointer to aim, the host picks one of the
    /// shown <see cref="Elements"/> through <see cref="Choose"/>, or points at one through
    /// <see cref="Pointed"/>, which GetReleaseToUse may then use.
    /// </summary>
    public class RadialBase : MonoBehaviour
    {
        public bool CanOpen = true;
        public bool ShouldAnimateIn;
        public Action<float> OnInteractionDelay;
        public Func<bool> GetClose = CloseOnEscape;
        public Func<bool> GetReleaseToUse;

        public bool IsOpen { get; private set; }

        /// <summary>The frame the menu last closed on.</summary>
        public int ClosedFrame { get; private set; } = -1;

        /// <summary>The entries shown while open.</summary>
        public List<RadialMenuElement> Elements { get; } = new List<RadialMenuElement>();

        /// <summary>The shown entry the player points at, if any; none while the menu is closed.</summary>
        public RadialMenuElement Pointed { get; set; }

        /// <summary>The radial does not open over the build mode, whose clicks place pieces.</summary>
        public bool InRadialBlockingPlaceMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Player.m_localPlayer != null && Player.m_localPlayer.InPlaceMode(); }
        }

        public void Open(IRadialConfig config, IRadialConfig back = null)
        {
            if (InRadialBlockingPlaceMode || !CanOpen)
            {
                return;
            }
            config.InitRadialConfig(this);
        }

        /// <summary>Shows the entries under the menu, replacing any shown before, and opens it.</summary>
        public void ConstructRadial(IEnumerable<RadialMenuElement> elements)
        {
            ClearElements();
            foreach (RadialMenuElement element in elements)
            {
                element.transform.SetParent(transform, false);
                element.gameObject.SetActive(true);
                Elements.Add(element);
            }
            IsOpen = true;
        }

        /// <summary>
        /// Runs the entry's Interact; when it did its work and the entry closes on interact, the
        /// menu closes.
        /// </summary>
        public void Choose(RadialMenuElement element)
        {
            bool close = element.CloseOnInteract;
            bool done = element.Interact == null || element.Interact();
            if (done && close && IsOpen)
            {
                Close();
            }
        }

        /// <summary>Closing also puts the menu's hooks back, so the next opener starts afresh.</summary>
        public void Close()
        {
            ClearElements();
            IsOpen = false;
            ClosedFrame = Time.frameCount;
            GetClose = CloseOnEscape;
            GetReleaseToUse = null;
            OnInteractionDelay = null;
            ShouldAnimateIn = false;
        }

        private void Update()
        {
            // Releasing the menu key uses the pointed entry, as a choice does.
            if (IsOpen && Pointed != null && GetReleaseToUse != null && GetReleaseToUse())
            {
                Choose(Pointed);
            }
            if (IsOpen && GetClose != null && GetClose())
            {
                Close();
            }
        }

        private void ClearElements()
        {
            foreach (RadialMenuElement element in Elements)
            {
                if (element != null)
                {
                    Destroy(element.gameObject);
                }
            }
            Elements.Clear();
            // A pointed entry is one of those shown, so it goes with them.
            Pointed = null;
        }

        private static bool CloseOnEscape()
        {
            return ZInput.GetKeyDown(KeyCode.Escape);
        }
    }

    /// <summary>The radial menu's settings and the prefab its entries are copied from.</summary>
    public class RadialData
    {
        private static RadialData s_so;

        public static RadialData SO
        {
            get { return s_so ??= new RadialData(); }
        }

        /// <summary>Seconds a menu key must be held before releasing it uses an entry.</summary>
        public float HoldCloseDelay = 0.3f;
        public RadialMenuElement m_elementPrefab;

        private RadialData()
        {
            // The prefab stays inactive, as a prefab is not part of the scene; copies are shown by
            // ConstructRadial.
            var prefab = new GameObject("RadialMenuElement");
            prefab.SetActive(false);
            m_elementPrefab = prefab.AddComponent<RadialMenuElement>();
        }
    }

    /// <summary>One entry of the radial menu; Interact does the entry's work and says whether it did.</summary>
    public class RadialMenuElement : MonoBehaviour
    {
        public string Name = "";
        public string SubTitle = "";
        public string Description = "";
        public Sprite Icon;
        public Func<bool> Interact;
        public bool CloseOnInteract = true;
    }
}

/// <summary>The HUD's own radial config; the game's menu has no entries in this small world.</summary>
public class OpenRadialConfig : IRadialConfig
{
    public string LocalizedName
    {
        get { return "Menu"; }
    }

    public Sprite Sprite
    {
        get { return null; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitRadialConfig(RadialBase radial)
    {
        radial.ConstructRadial(new List<RadialMenuElement>());
    }
}
