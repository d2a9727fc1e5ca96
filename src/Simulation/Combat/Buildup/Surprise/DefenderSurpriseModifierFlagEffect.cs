/*
 * A pooled flag effect on a house that stores a target star system and a configured amount,
 * displayed as the percentage chance of the enemy losing surprise when that system is added in
 * combat. Instances come from a pool of 128 and are initialized either from a config name or a
 * config object. Release clears the target system so a reused instance does not keep the old one.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
	class DefenderSurpriseModifierFlagEffect : SimpleFlagEffect<House, DefenderSurpriseModifierFlagEffect.EffectConfig>
	{
		/// <summary>
		/// Takes an instance from the pool and initializes it; this overload resolves the config by
		/// name, the next one takes the config directly.
		/// </summary>
		public static DefenderSurpriseModifierFlagEffect Get(Game game, string configName, House house, StarSystem targetSystem)
		{
			var effect = DisposablePooledObject.Get(() => new DefenderSurpriseModifierFlagEffect(), 128);
			effect.InitializeDefenderSurpriseModifierFlagEffect(game, configName, house, targetSystem);
			return effect;
		}

		public static DefenderSurpriseModifierFlagEffect Get(Game game, EffectConfig config, House house, StarSystem targetSystem)
		{
			var effect = DisposablePooledObject.Get(() => new DefenderSurpriseModifierFlagEffect(), 128);
			effect.InitializeDefenderSurpriseModifierFlagEffect(game, config, house, targetSystem);
			return effect;
		}

		protected DefenderSurpriseModifierFlagEffect()
		{ }

		protected void InitializeDefenderSurpriseModifierFlagEffect(Game game, string configName, House house, StarSystem targetSystem)
		{
			InitializeSimpleFlagEffect(game, configName, house);
			TargetSystem = targetSystem;
		}

		protected void InitializeDefenderSurpriseModifierFlagEffect(Game game, EffectConfig config, House house, StarSystem targetSystem)
		{
			InitializeSimpleFlagEffect(game, config, house);
			TargetSystem = targetSystem;
		}



		/// <summary>
		/// Persisted with the effect so the target survives save and load.
		/// </summary>
		[PersistableProperty]
		public StarSystem TargetSystem { get; private set; }

		/// <summary>
		/// Always true here; subclasses can override it.
		/// </summary>
		public virtual bool IsVisibleToAttacker { get { return true; } }



		protected override void OnRelease()
		{
			base.OnRelease();
			TargetSystem = null;
		}

		/// <summary>
		/// Supplies the Amount and TargetSystem values that the description template in
		/// EffectConfig refers to.
		/// </summary>
		public override void Populate(Dictionary<string, object> textDictionary)
		{
			base.Populate(textDictionary);
			textDictionary["Amount"] = GetAmount();
			textDictionary["TargetSystem"] = TargetSystem;
		}

		/// <summary>
		/// Virtual so subclasses can compute the amount instead of using the configured value.
		/// </summary>
		public virtual float GetAmount()
		{
			return Config.Amount;
		}



		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			public EffectConfig(string configName, string reasonScript, float amount)
				: base(
				configName,
				"<av>{Amount}%</av> Chance of Enemy Losing Surprise when adding {TargetSystem} in combat",
				reasonScript,
				amount)
			{ }
		}
	}
}
