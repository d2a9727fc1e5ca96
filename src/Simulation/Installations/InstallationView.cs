/*
 * Wraps an Installation as a read-only view for UI code. Each property forwards to the wrapped
 * installation, IsFunctional reduces its state to a single check against
 * InstallationState.Functional, and AppendEffectIcons passes the caller's list straight through.
 * The installations panel reuses the ranged, under-construction and effects images as layers on
 * its cells.
 */
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
    public class InstallationView
    {
        public static readonly IImage UnderConstructionIcon = new SimpleImageRef("installationunderconstructionoverlay", RGBColor.FromHex("FF7F00FF"));

        public static readonly IImage RangedIcon = new SimpleImageRef("icon_installation_ranged", RGBColor.FromHex("FF7F00FF"));

        public static readonly IImage RangedIconUnderlay = new SimpleImageRef("installation_ranged_underlay");

        public static readonly IImage WealthIconUnderlay = new SimpleImageRef("installation_wealth_underlay");

        public static readonly IImage EffectsIconUnderlay = new SimpleImageRef("installation_effects_underlay");

        private readonly Installation Installation;

        public IImage Image => this.Installation.Image;

        public IImage ImageTint => Installation.ImageTint;

        public RGBColor BorderColor => this.Installation.BorderColor;

        public IImage Icon => this.Installation.Icon;

        public bool IsFunctional => this.Installation.State == InstallationState.Functional;

        public bool IsRanged => this.Installation.IsRanged;

        public bool IsBaseWealthGenerating => this.Installation.IsBaseWealthGenerating;

        public LazyText Effects => this.Installation.EffectsDescriptionShort;

        /// <summary>
        /// Internal, so views are created only inside this assembly. The readonly field keeps the
        /// given installation for the view's lifetime.
        /// </summary>
        internal InstallationView(Installation installation)
        {
            this.Installation = installation;
        }

        public void AppendEffectIcons(IList<IImage> list)
        {
            this.Installation.AppendEffectIcons(list);
        }
    }
}
