/*
 * Base class for opinion flag effects that attach to an entity and feed approval values into the
 * opinion system. A subclass factory calls InitializeOpinionFlagEffect to set the config name and
 * the entity, which then calls Initialize to bind the game and resolve the config. Only ConfigName
 * and Entity are persisted, so Initialize must run again after loading to restore Game and Config.
 * Added and Removed register the effect with the entity's component and then trigger recalculation
 * through OnAdded and OnRemoved.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects
{
    internal abstract class OpinionFlagEffect<TEffectConfig> : DisposablePooledObject, IOpinionFlagEffect, IInitializable
        where TEffectConfig : OpinionFlagEffectConfig, new()
    {
        [PersistableField]
        private string ConfigName;

        [PersistableProperty]
        protected Entity Entity { get; private set; }

        protected Game Game { get; private set; }

        protected TEffectConfig Config { get; set; }

        protected OpinionFlagEffect()
        {
        }

        protected void InitializeOpinionFlagEffect(Game game, string configName, Entity entity)
        {
            ConfigName = configName;
            Entity = entity;
            Initialize(game);
        }

        public virtual void Initialize(Game game)
        {
            Game = game;

            // When no config of the right type is found under the name, the shared DefaultConfig
            // is used, with Amount 0 and a null DescriptionScript. With an empty name, any Config
            // already set is kept.
            if (!string.IsNullOrEmpty(ConfigName))
                Config = Parameters.GetConfig(ConfigName) as TEffectConfig;

            if (Config == null)
                Config = DefaultConfig;
        }

        protected override void OnRelease()
        {
            Game = null;
            Entity = null;
        }

        public void Added()
        {
            // Entity must be set before Added or Removed is called. If the entity has no
            // component, the effect is not registered and OnAdded or OnRemoved does not run.
            OpinionFlagEffectsComponent component = Entity.Get<OpinionFlagEffectsComponent>();

            if (component != null)
            {
                component.AddOpinionFlagEffect(this);

                OnAdded();
            }
        }

        public void Removed()
        {
            OpinionFlagEffectsComponent component = Entity.Get<OpinionFlagEffectsComponent>();

            if (component != null)
            {
                component.RemoveOpinionFlagEffect(this);

                OnRemoved();
            }
        }

        protected virtual void OnAdded()
        {
            Game.Domains.Get<RelationshipsDom>().RecalculateReverseApprovals(Entity);
        }

        protected virtual void OnRemoved()
        {
            Game.Domains.Get<RelationshipsDom>().RecalculateReverseApprovals(Entity);
        }

        public abstract LazyText GetDescription();

        public abstract bool IsApplicableTo(Character sourceCharacter, Character targetCharacter);

        public abstract float GetApproval(Character sourceCharacter, Character targetCharacter);

        public abstract LazyText GetApprovalDescription();

        public abstract float GetGeneralApproval();

        /// <summary>
        /// A static field of a generic class exists once per config type, so all effects of one
        /// config type share this instance.
        /// </summary>
        private static TEffectConfig DefaultConfig = new TEffectConfig();
    }
}
