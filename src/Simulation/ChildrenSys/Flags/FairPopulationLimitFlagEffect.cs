/*
 * Flag effect on a house that adjusts the house's fair population limit by a configured amount,
 * together with the story node that creates it. Instances come from a pool through the two Get
 * factories, one keyed by config name and one by a config object, and are then initialized for the
 * target house. Adding or removing the flag makes the house's children component recompute its
 * limit from current income. The node builds configs whose name is its TextKey.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Text;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Flags
{
    internal class FairPopulationLimitFlagEffect : SimpleFlagEffect<House, FairPopulationLimitFlagEffect.EffectConfig>
    {
        public static FairPopulationLimitFlagEffect Get(Game game, string configName, House house)
        {
            // The instance comes from DisposablePooledObject with the constructor as its factory.
            // InitializeSimpleFlagEffect then binds it to the game, the named config and the
            // house.
            FairPopulationLimitFlagEffect newFlagEffect = DisposablePooledObject.Get(() => { return new FairPopulationLimitFlagEffect(); });
            newFlagEffect.InitializeSimpleFlagEffect(game, configName, house);
            return newFlagEffect;
        }
        public static FairPopulationLimitFlagEffect Get(Game game, EffectConfig config, House house)
        {
            FairPopulationLimitFlagEffect newFlagEffect = DisposablePooledObject.Get(() => { return new FairPopulationLimitFlagEffect(); });
            newFlagEffect.InitializeSimpleFlagEffect(game, config, house);
            return newFlagEffect;
        }
        /// <summary>
        /// Protected, so instances are created only through the Get factories or by subclasses.
        /// </summary>
        protected FairPopulationLimitFlagEffect() : base()
        {
        }

        public virtual float GetAmount()
        {
            // The amount comes from the config, so every effect that shares a config also shares
            // its amount.
            return Config.Amount;
        }

        #region Lifecycle

        public override void Added()
        {
            // The limit is recomputed only after base.Added has run.
            base.Added();

            // Tell the house to recalculate its fair pop limit
            if (Entity != null)
            {
                // A house without a HouseChildrenComponent is left unchanged.
                HouseChildrenComponent childrenComponent = Entity.Get<HouseChildrenComponent>();
                if (childrenComponent != null)
                    childrenComponent.UpdateLimitBasedOnCurrentIncome();
            }
        }

        public override void Removed()
        {
            // The recalculation also runs after removal, so the house's limit is refreshed once
            // this flag is gone.
            base.Removed();

            // Tell the house to recalculate its fair pop limit
            if (Entity != null)
            {
                HouseChildrenComponent childrenComponent = Entity.Get<HouseChildrenComponent>();
                if (childrenComponent != null)
                    childrenComponent.UpdateLimitBasedOnCurrentIncome();
            }
        }

        #endregion Lifecycle

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// Passes the shared flag script text from Parameters together with the caller's reason
            /// and amount.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(  configName,
                         Parameters.GetString("Children.FairPopulationLimitFlagEffect.FlagScript"),
                         reasonScript,
                         amount)
            {
            }
        }
    }

    [UseReadableName("House Size Limit")]
    internal class FairPopulationLimitFlagEffectNode : SimpleFlagEffectWithAmountNode<House, FairPopulationLimitFlagEffect, FairPopulationLimitFlagEffect.EffectConfig>
    {
        public FairPopulationLimitFlagEffectNode()
            : base(0.0f, -10000.0f, 10000.0f, ModifierType.SimpleModifier)
        {
            HelpInfo = "Increases or decreases the house's fair population limit by this value";
        }

        protected override FairPopulationLimitFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            // The node's TextKey becomes the config name, and the reason text supplied by the
            // caller becomes the config's reason.
            return new FairPopulationLimitFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(House house)
        {
            // Looks the effect up by TextKey, which is the same name GetConfig gives its configs.
            return FairPopulationLimitFlagEffect.Get(Game, TextKey, house);
        }
    }
}
