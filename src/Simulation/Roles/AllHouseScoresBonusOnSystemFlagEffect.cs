/*
 * Defines a flag effect that sits on a star system and carries a configured amount. It comes with
 * three creator nodes that turn editor input into a config and a live effect. The effect has no
 * scoring logic of its own: when it is added to or removed from a system, it marks the current
 * ruling house's area-score cache dirty. Each node's GetConfig builds the config, and its Get
 * creates the effect under the same config name.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
    internal class AllHouseScoresBonusOnSystemFlagEffect : SimpleFlagEffect<StarSystem, AllHouseScoresBonusOnSystemFlagEffect.EffectConfig>
    {
        #region EffectConfig

        /// <summary>
        /// The full and short flag scripts come from fixed parameter keys; only the config name,
        /// reason script and amount vary per instance.
        /// </summary>
        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(configName, 
                    Parameters.GetString("Roles.AllHouseScoresBonusOnSystemFlagEffect.FlagScript"),
                    Parameters.GetString("Roles.AllHouseScoresBonusOnSystemFlagEffect.FlagScript.Short"),
                    reasonScript, amount)
            { }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Takes an instance from DisposablePooledObject.Get, whose lambda builds a new one when
        /// needed, and initializes it for the system by config name. The next overload does the
        /// same from a config object.
        /// </summary>
        public static AllHouseScoresBonusOnSystemFlagEffect Get(Game game, string configName, StarSystem starSystem)
        {
            var effect = DisposablePooledObject.Get((() => new AllHouseScoresBonusOnSystemFlagEffect()), 128);
            effect.InitializeSimpleFlagEffect(game, configName, starSystem);
            return effect;
        }

        public static AllHouseScoresBonusOnSystemFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem)
        {
            var effect = DisposablePooledObject.Get((() => new AllHouseScoresBonusOnSystemFlagEffect()), 128);
            effect.InitializeSimpleFlagEffect(game, config, starSystem);
            return effect;
        }

        protected AllHouseScoresBonusOnSystemFlagEffect()
        {}

        #endregion

        /// <summary>
        /// Calls the base first, then marks the ruling house's HouseAreaScores cache. A system
        /// without a ruling house, or a house without that component, skips the marking.
        /// </summary>
        public override void Added()
        {
            base.Added();

            if (Entity.RulingHouse != null)
            {
                var scoreManager = Entity.RulingHouse.Get<HouseAreaScores>();

                if (scoreManager != null)
                {
                    scoreManager.MarkCacheAsDirty();
                }
            }
        }

        /// <summary>
        /// The ruler is read at removal time, so if the system changed hands while the effect was
        /// active, the house marked here is not the one marked in Added.
        /// </summary>
        public override void Removed()
        {
            base.Removed();

            if (Entity.RulingHouse != null)
            {
                var scoreManager = Entity.RulingHouse.Get<HouseAreaScores>();

                if (scoreManager != null)
                {
                    scoreManager.MarkCacheAsDirty();
                }
            }
        }
    }

    /// <summary>
    /// Uses TextKey as the config name in both GetConfig and Get, so the config built here and the
    /// effect created by Get share one name.
    /// </summary>
    internal class AllHouseScoresBonusOnSystemFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, AllHouseScoresBonusOnSystemFlagEffect, AllHouseScoresBonusOnSystemFlagEffect.EffectConfig>
    {
        #region Constructors

        public AllHouseScoresBonusOnSystemFlagEffectNode() : base()
        { }

        #endregion

        #region Methods

        protected override AllHouseScoresBonusOnSystemFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new AllHouseScoresBonusOnSystemFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            return AllHouseScoresBonusOnSystemFlagEffect.Get(Game, TextKey, starSystem);
        }

        #endregion
    }

    internal class AllHouseScoresBonusOnSystemInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<AllHouseScoresBonusOnSystemFlagEffect, AllHouseScoresBonusOnSystemFlagEffect.EffectConfig>
    {
        public AllHouseScoresBonusOnSystemInstallationFlagEffectNode() : base(Flags.Creator.ModifierType.SimpleModifier)
        {
            Icon = StaticIcon;
        }

        /// <summary>
        /// The reasonDescriptionScript argument is ignored: the installation's name takes its place
        /// as the reason script.
        /// </summary>
        protected override AllHouseScoresBonusOnSystemFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new AllHouseScoresBonusOnSystemFlagEffect.EffectConfig(GetConfigName(), GetInstallationName(), amount);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            return AllHouseScoresBonusOnSystemFlagEffect.Get(Game, GetConfigName(), starSystem);
        }

        private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("icon_ruler", RGBColors.White);
    }

    /// <summary>
    /// Installation node for the role-specific HouseScoreBonusOnSystemFlagEffect; its fixed
    /// role-selection child decides which HouseRole goes into the config.
    /// </summary>
    internal class HouseScoreBonusOnSystemInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<HouseScoreBonusOnSystemFlagEffect, HouseScoreBonusOnSystemFlagEffect.EffectConfig>
    {
        private Engine.Creator.Story.StoryEnumSelectionNode<HouseRole> RoleSelector;

        /// <summary>
        /// Read from the selected role on each access; the empty setter discards assignments, so
        /// Icon always follows the selector.
        /// </summary>
        public override IImage Icon
        {
            get
            {
                return RolesDom.GetIcon(RoleSelector.GetSelectedItem());
            }
            protected set
            {}
        }

        public HouseScoreBonusOnSystemInstallationFlagEffectNode()
            : base(Flags.Creator.ModifierType.SimpleModifier)
        {
            AddFixedChild(RoleSelector = new Engine.Creator.Story.StoryEnumSelectionNode<HouseRole>());
        }

        protected override HouseScoreBonusOnSystemFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new HouseScoreBonusOnSystemFlagEffect.EffectConfig(GetConfigName(), GetInstallationName(), amount, RoleSelector.GetSelectedItem());
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            return HouseScoreBonusOnSystemFlagEffect.Get(Game, GetConfigName(), starSystem);
        }

    }
}
