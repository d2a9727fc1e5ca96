/*
 * Ties a house flag to rebellion risk on that house's home system for as long as the house rules.
 * When the editor node loads, it registers an EffectConfig under its TextKey, holding the amount
 * as a fraction and the TextKey as the risk name. The node then hands out pooled effect objects
 * bound to a house. Each effect looks up its config by name. On Added it registers with the
 * house's EntityFlags and adds a risk event if the house is ruling. Removed undoes both steps. A
 * manager component on star systems reacts to ruling-house changes by clearing the old house's
 * risks and applying the new house's.
 */
using System;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Utility;
using Math=System.Math;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.RulingHouseRiskFactor
{
    class RebellionRiskFromRulingHouseFlagEffect : DisposablePooledObject, IFlagEffect, IPersistable,IInitializable
    {
        /// <summary>
        /// An immutable pair of amount and risk name, shared by every effect made from one editor
        /// node.
        /// </summary>
        public class EffectConfig
        {
            public readonly float Amount;
            public readonly string RiskName;

            public EffectConfig(float amount, string riskName)
            {
                Amount = amount;
                RiskName = riskName;
            }

            /// <summary>
            /// This fallback has amount 0, so an effect with a missing config adds an event that
            /// does not change the risk.
            /// </summary>
            public static readonly EffectConfig Default = new EffectConfig(0, "BrokenReference");
        }

        /// <summary>
        /// Only House and ConfigName are persisted. Game and Config are rebuilt by Initialize from
        /// ConfigName.
        /// </summary>
        [PersistableProperty]
        public House House { get; private set; }
        [PersistableField]
        string ConfigName;
        Game Game;

        EffectConfig Config;

        /// <summary>
        /// The constructor is private, so instances only come from Get through the pool.
        /// </summary>
        private RebellionRiskFromRulingHouseFlagEffect()
        {

        }
        public static RebellionRiskFromRulingHouseFlagEffect Get(Game game, string configName, House house)
        {
            // A pooled instance may be reused. ConfigName, House, Game and Config are all
            // overwritten here or in Initialize before the effect is used.
            var effect = DisposablePooledObject.Get(() => new RebellionRiskFromRulingHouseFlagEffect(), 128);
            effect.ConfigName = configName;
            effect.House = house;
            ((IInitializable)effect).Initialize(game);
            return effect;
        }

        void IInitializable.Initialize(Game game)
        {
            Game = game;
            // The config is found by name. A missing config, or one of another type, falls back to
            // Default.
            Config = Parameters.GetConfig(ConfigName) as EffectConfig;
            if (Config == null)
            {
                Config = EffectConfig.Default;
            }
        }

        /// <summary>
        /// Releasing drops the references to Game and House. ConfigName and Config stay until the
        /// next Get overwrites them.
        /// </summary>
        protected override void OnRelease()
        {
            Game = null;
            House = null;
        }

        public LazyText GetDescription()
        {
            // Example: Amount 0.05 shows as +5 and Amount -0.1 shows as -10. The minus sign comes
            // from the number format, because the explicit plus is only added above zero.
            return LazyText.Get("<v>" + (Config.Amount > 0 ? "+" : "") + (Config.Amount*100).ToString("n0") + "</v> to rebellion risk on colony ",House," is ruling");
        }

        /// <summary>
        /// The effect registers with the house's flags first, then applies risk only if the house
        /// is ruling right now.
        /// </summary>
        public virtual void Added()
        {
            EntityFlags house = House.Get<EntityFlags>();
            if (house != null)
            {
                house.AddFlagEffect(this);
            }
            AddRiskIfRuling();
        }
        public virtual void Removed()
        {
            EntityFlags house = House.Get<EntityFlags>();
            if (house != null)
            {
                house.RemoveFlagEffect(this);
            }

            // Risk is only added while the house rules, so removal is limited to that case and
            // targets the same home system.
            if (House.IsRuling())
            {
               RemoveRisk(House.HomeSystem);
            }
        }

        public void AddRiskIfRuling()
        {
            if (House.IsRuling())
            {
                // Risk always lands on the house's home system, with a decay of 0. Story effects,
                // by contrast, pass a per-tick decay.
                SystemRebellionComponent starComponent = House.HomeSystem.Get<SystemRebellionComponent>();
                if (starComponent != null)
                {
                    starComponent.AddEvent(Config.RiskName, Config.Amount, 0);
                }
            }
        }

        public void RemoveRisk(StarSystem starSystem)
        {
            if (starSystem != null)
            {
                SystemRebellionComponent starComponent = starSystem.Get<SystemRebellionComponent>();
                if (starComponent != null)
                {
                    // This removes every event with this risk name from the system, not just the
                    // one this instance added. Effects that share a config are therefore cleared
                    // together.
                    starComponent.RemoveAllEvents(Config.RiskName);
                }
            }
        }
    }
    
    class RebellionRiskFromRulingHouseFlagEffectNode : FlagEffectNode<House>
    {
        readonly StoryNumberNode Probability;
        readonly StoryStringNode RiskSummary;
        readonly StoryStringNode RiskDescription;

        public RebellionRiskFromRulingHouseFlagEffectNode()
            : base(null, null)
        {
            Serialization.TextKeyName = "RebellionRiskFromRulingHouseFlag";
            AddFixedChild(RiskSummary = new StoryStringNode(StringPropertySize.Small, false, null, "Risk Summary", "Context is not available for this"));
            RiskSummary.Serialization.IdentifierName = "Summary";
            RiskSummary.Serialization.Mode = SerializationMode.TextAttribute;

            AddFixedChild(RiskDescription = new StoryStringNode(StringPropertySize.Medium, true, null, "Risk Tooltip", "Context is not available for this"));
            RiskDescription.Serialization.IdentifierName = "Description";
            RiskDescription.Serialization.Mode = SerializationMode.TextAttribute;

            // Entered in percent, from -100 to 100 with a default of 5. OnLoad divides it by 100
            // before storing it.
            AddFixedChild(Probability = new StoryNumberNode("Probability", 5, -100, 100));
        }

        protected override void OnLoad(CreatorPack creatorPack)
        {
            base.OnLoad(creatorPack);
            // TextKey is both the config name and the risk name. Events created through this node
            // can therefore be removed by that key alone.
            creatorPack.SetConfig(TextKey,
                                  new RebellionRiskFromRulingHouseFlagEffect.EffectConfig(
                                      Probability.GetValue()/100, TextKey));
        }

        public override IFlagEffect Get(House house)
        {
            if (house != null)
            {
                // A null house yields no effect.
                return RebellionRiskFromRulingHouseFlagEffect.Get(Game, TextKey, house);
            }
            return null;
        }
    }

    /// <summary>
    /// This component is attached to star systems and monitors their ruling house. If the house
    /// has the RebellionRiskFromRulingHouseFlag, the risk for the system will be updated when the
    /// ruling house changes.
    /// </summary>
    [AttachOnCreate(typeof(StarSystem), false)]
    class RulingHouseRiskFactorManager : StarSystemComponent, IEntityEventSubscriber<RulingHouseChangedEventArgs>
    {
        public override void OnStart()
        {
            // The manager listens to its own system's ruling-house event from the start of the
            // component.
            StarSystem.Get<RulingHouseChangedEvent>().Subscribe(this);
        }

        /// <summary>
        /// The previous house's risks are cleared before the new house's are added. Either house
        /// may be null, for example when a system gains or loses its ruler.
        /// </summary>
        void IEntityEventSubscriber<RulingHouseChangedEventArgs>.HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
        {
            if (eventArgs.PrevRulingHouse != null)
            {
                RemoveRisks(eventArgs.PrevRulingHouse);
            }

            if (eventArgs.NewRulingHouse != null)
            {
                AddRisks(eventArgs.NewRulingHouse);
            }
        }

        void RemoveRisks(House house)
        {
            EntityFlags houseFlags = house.Get<EntityFlags>();
            if (houseFlags != null)
            {
                // The flag-effect collection is disposable and is released after the loop. Only
                // effects bound to this exact house are touched.
                using (var riskFactors = houseFlags.GetAllFlagEffects<RebellionRiskFromRulingHouseFlagEffect>())
                {
                    for (int i = 0; i < riskFactors.Count; i++)
                    {
                        if (riskFactors[i].House == house)
                        {
                            // Removal targets this manager's own system, whereas the Removed
                            // method targets the house's home system.
                            riskFactors[i].RemoveRisk(StarSystem);
                        }
                    }
                }
            }
        }

        void AddRisks(House house)
        {
            EntityFlags houseFlags = house.Get<EntityFlags>();
            if (houseFlags != null)
            {
                using (var riskFactors = houseFlags.GetAllFlagEffects<RebellionRiskFromRulingHouseFlagEffect>())
                {
                    for (int i = 0; i < riskFactors.Count; i++)
                    {
                        if (riskFactors[i].House == house)
                        {
                            // AddRiskIfRuling checks IsRuling again and uses the new house's home
                            // system, so nothing is added unless the house already counts as
                            // ruling when the event is handled.
                            riskFactors[i].AddRiskIfRuling();
                        }
                    }
                }
            }
        }
    }
}
