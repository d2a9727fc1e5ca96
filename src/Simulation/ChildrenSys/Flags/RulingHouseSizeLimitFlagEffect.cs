/*
 * Flag effect placed on a star system that shifts the fair population limit of whichever house
 * rules that system, together with the story node that creates it. Pooled instances come from the
 * Get factories and are bound to a system, while the amount lives in EffectConfig. Added and
 * Removed each ask the ruling house's children component to recompute its limit, so only the house
 * ruling the system at that moment is told. The node builds configs named after its TextKey.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Flags
{
    internal class RulingHouseSizeLimitFlagEffect : SimpleFlagEffect<StarSystem, RulingHouseSizeLimitFlagEffect.EffectConfig>
    {
        public static RulingHouseSizeLimitFlagEffect Get(Game game, string configName, StarSystem starSystem)
        {
            // Pooled instance, bound by InitializeSimpleFlagEffect to the game, the named config
            // and the system.
            RulingHouseSizeLimitFlagEffect newFlagEffect = DisposablePooledObject.Get(() => { return new RulingHouseSizeLimitFlagEffect(); });
            newFlagEffect.InitializeSimpleFlagEffect(game, configName, starSystem);
            return newFlagEffect;
        }
        public static RulingHouseSizeLimitFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem)
        {
            RulingHouseSizeLimitFlagEffect newFlagEffect = DisposablePooledObject.Get(() => { return new RulingHouseSizeLimitFlagEffect(); });
            newFlagEffect.InitializeSimpleFlagEffect(game, config, starSystem);
            return newFlagEffect;
        }
        protected RulingHouseSizeLimitFlagEffect() : base()
        {
        }

        public virtual float GetAmount()
        {
            // Read from the shared config on every call.
            return Config.Amount;
        }

        #region Lifecycle

        public override void Added()
        {
            base.Added();

            // If the system has a ruling house, tell it to recalculate its fair pop limit
            if ((Entity != null) && (Entity.RulingHouse != null))
            {
                // Entity.RulingHouse is read at the moment of the call. A system without a ruling
                // house triggers no recalculation, and a house without a HouseChildrenComponent is
                // skipped.
                HouseChildrenComponent childrenComponent = Entity.RulingHouse.Get<HouseChildrenComponent>();
                if (childrenComponent != null)
                    childrenComponent.UpdateLimitBasedOnCurrentIncome();
            }
        }

        public override void Removed()
        {
            base.Removed();

            // If the system has a ruling house, tell it to recalculate its fair pop limit
            if ((Entity != null) && (Entity.RulingHouse != null))
            {
                // As in Added, the house told to recalculate is the one ruling the system when the
                // flag is removed. That need not be the house that ruled it when the flag was
                // added.
                HouseChildrenComponent childrenComponent = Entity.RulingHouse.Get<HouseChildrenComponent>();
                if (childrenComponent != null)
                    childrenComponent.UpdateLimitBasedOnCurrentIncome();
            }
        }

        #endregion Lifecycle

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// Unlike the house-level config, this one passes a short flag script alongside the
            /// full one.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(  configName,
                         Parameters.GetString("Children.RulingHouseSizeLimitFlagEffect.FlagScript"),
                         Parameters.GetString("Children.RulingHouseSizeLimitFlagEffect.FlagScript.Short"),
                         reasonScript,
                         amount)
            {
            }
        }
    }

    internal class RulingHouseSizeLimitFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, RulingHouseSizeLimitFlagEffect, RulingHouseSizeLimitFlagEffect.EffectConfig>
    {
        public RulingHouseSizeLimitFlagEffectNode()
            : base(0.0f, -10000.0f, 10000.0f, ModifierType.SimpleModifier)
        {
            // The node targets a star system. The amount reaches the system's ruling house through
            // the lifecycle calls above.
            HelpInfo = "Increases or decreases the house's fair population limit by this value";
        }

        protected override RulingHouseSizeLimitFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            // TextKey becomes the config name, while the reason and amount come from the caller.
            return new RulingHouseSizeLimitFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            // Looks the effect up by TextKey, matching the name used in GetConfig.
            return RulingHouseSizeLimitFlagEffect.Get(Game, TextKey, starSystem);
        }
    }
}
