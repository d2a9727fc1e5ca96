/*
 * A flag effect on a house that raises its attack strength against one target system, by a
 * percentage amount taken from its config. Both Get overloads take a pooled instance, initialize
 * it from either a config name or a config object, and then set the target. OnRelease clears the
 * target so a reused instance does not keep it. GetFleetStrengthModifier wraps the flag itself, so
 * the modifier reads the amount and target from the flag whenever it is evaluated.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator {
	internal class AttackOnTargetSystemModifierFlagEffect : SimpleFlagEffect<House,AttackOnTargetSystemModifierFlagEffect.EffectConfig>, IAttackOnTargetSystemFlagEffect {
		public static AttackOnTargetSystemModifierFlagEffect Get(Game game, string configName, House house, StarSystem targetSystem) {
			var flag = DisposablePooledObject.Get(() => new AttackOnTargetSystemModifierFlagEffect(), 128);
			flag.InitializeSimpleFlagEffect(game, configName, house);
			// The target is per-instance state, not part of the config, so it is set after
			// initialization.
			flag.TargetSystem = targetSystem;
			return flag;
		}

		public static AttackOnTargetSystemModifierFlagEffect Get(Game game, EffectConfig config, House house, StarSystem targetSystem) {
			var flag = DisposablePooledObject.Get(() => new AttackOnTargetSystemModifierFlagEffect(), 128);
			flag.InitializeSimpleFlagEffect(game, config, house);
			flag.TargetSystem = targetSystem;
			return flag;
		}

		public class EffectConfig : SimpleFlagEffectConfigWithAmount {
			public EffectConfig(string configName, string reasonScript, float amount) : base(configName,
				"<av>{Amount}%</av> to attacks on {TargetSystem} by {House}", reasonScript, amount) {
			}
		}

		[PersistableProperty]
		public StarSystem TargetSystem { get; private set; }

		/// <summary>
		/// Protected, so outside code obtains instances through Get.
		/// </summary>
		protected AttackOnTargetSystemModifierFlagEffect() {}
		
		protected override void OnRelease() {
			base.OnRelease();
			// Drops the target reference before the instance returns to the pool.
			TargetSystem = null;
		}

		public override void Populate(Dictionary<string, object> textDictionary) {
			base.Populate(textDictionary);
			// Uses GetAmount rather than Config.Amount, so an override in a subclass also changes
			// the displayed amount.
			textDictionary["Amount"] = GetAmount();
			textDictionary["House"] = Entity;
			textDictionary["TargetSystem"] = TargetSystem;
		}

		/// <summary>
		/// Virtual so subclasses can compute the amount; the modifier's Bonus follows whatever this
		/// returns.
		/// </summary>
		public virtual float GetAmount() {
			return Config.Amount;
		}

		public IFleetStrengthModifier GetFleetStrengthModifier() {
			return new FleetStrengthModifier(this);
		}

		public class FleetStrengthModifier : IFleetStrengthModifier, IDynamicFleetStrengthModifier {
			[PersistableField]
			private AttackOnTargetSystemModifierFlagEffect FlagEffect;

			/// <summary>
			/// An amount of 20 gives a Bonus of 0.2, shown by AppendTo as +20 Strength.
			/// </summary>
			public float Bonus => FlagEffect.GetAmount() / 100f;

			public LazyText Description => LazyText.Get("Stronger attack on ", FlagEffect.TargetSystem);

			public void AppendTo(LazyText text, TextContext context) {
				text.AppendColorCodedSigned(Bonus * 100).Append(" Strength (Attack on ", FlagEffect.TargetSystem," by ",FlagEffect.Entity,")");
			}

			public FleetStrengthModifier(AttackOnTargetSystemModifierFlagEffect flagEffect) {
				FlagEffect = flagEffect;
			}
		}
	}
}
