/*
 * Defines a pooled flag effect on a house that carries a percentage amount and a target star
 * system, described as the chance of losing surprise when attacking that system. Both Get
 * overloads take an instance from the pool and initialize it, one by config name and one by config
 * object, and then store the target. OnRelease clears the target before the instance is reused.
 * Populate feeds Amount and TargetSystem to the EffectConfig text template.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
    /// <summary>
    /// A house can attack a specific system with a chance not to gain surprise.
    /// </summary>
    class AttackerSurpriseModifierFlagEffect : SimpleFlagEffect<House, AttackerSurpriseModifierFlagEffect.EffectConfig>
    {
        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// The description template reads {Amount} and {TargetSystem}, and Populate fills both.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount) : base(configName, "<iav>{Amount}%</iav> Chance of Losing Surprise when adding {TargetSystem} in combat", reasonScript, amount)
            {
            }
        }

        public static AttackerSurpriseModifierFlagEffect Get(Game game, string configName, House house, StarSystem targetSystem)
        {
            // Pooled instances are reinitialized on every Get. Any state set during initialization
            // must therefore be cleared in OnRelease.
            var effect = DisposablePooledObject.Get(() => new AttackerSurpriseModifierFlagEffect(), 128);
            effect.InitializeAttackerSurpriseModifierFlagEffect(game, configName, house, targetSystem);
            return effect;
        }

        public static AttackerSurpriseModifierFlagEffect Get(Game game, EffectConfig config, House house, StarSystem targetSystem)
        {
            var effect = DisposablePooledObject.Get(() => new AttackerSurpriseModifierFlagEffect(), 128);
            effect.InitializeAttackerSurpriseModifierFlagEffect(game, config, house, targetSystem);
            return effect;
        }

        /// <summary>
        /// Only the initializers set this, and release resets it to null.
        /// </summary>
        [PersistableProperty]
        public StarSystem TargetSystem { get; private set; }

        protected AttackerSurpriseModifierFlagEffect() { }

        protected void InitializeAttackerSurpriseModifierFlagEffect(Game game, string configName, House house, StarSystem targetSystem)
        {
            InitializeSimpleFlagEffect(game, configName, house);
            TargetSystem = targetSystem;
        }

        protected void InitializeAttackerSurpriseModifierFlagEffect(Game game, EffectConfig config, House house, StarSystem targetSystem)
        {
            InitializeSimpleFlagEffect(game, config, house);
            TargetSystem = targetSystem;
        }

        protected override void OnRelease()
        {
            base.OnRelease();
            // Clearing the target stops a released pooled instance from holding on to a star
            // system reference.
            TargetSystem = null;
        }

        public override void Populate(Dictionary<string, object> textDictionary)
        {
            base.Populate(textDictionary);
            textDictionary["Amount"] = GetAmount();
            textDictionary["TargetSystem"] = TargetSystem;
        }

        /// <summary>
        /// The base version returns the configured amount. The method is virtual, so a subclass can
        /// supply a different amount to Populate.
        /// </summary>
        public virtual float GetAmount()
        {
            return Config.Amount;
        }
    }
}
