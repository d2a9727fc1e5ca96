/*
 * Pooled flag effect, generic over the entity it attaches to, that carries a role and a percentage
 * amount for skill increase rate. Instances come only from the static Get methods, which take one
 * from DisposablePooledObject and initialize it from either a config object or a config name. Role
 * and Amount are read straight from that config.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator
{
	using Telmetra.StarDynasties.Engine.DomainComponentModel;
	using Telmetra.StarDynasties.Engine.Memory;
	using Telmetra.StarDynasties.Engine.Simulation.Flags;

	// Provides a flag affect to a subject that represents a bonus to the increase rate of a role's skill
	internal class SkillIncreaseRateBonusFlagEffect<T> : SimpleFlagEffect<T, SkillIncreaseRateBonusFlagEffect<T>.EffectConfig>, ISkillIncreaseRateBonusFlagEffect where T : Entity
	{
		public static SkillIncreaseRateBonusFlagEffect<T> Get(Game game, EffectConfig config, T entity)
		{
			SkillIncreaseRateBonusFlagEffect<T> skillBonusFlagEffect = DisposablePooledObject.Get<SkillIncreaseRateBonusFlagEffect<T>>(delegate
			{
				return new SkillIncreaseRateBonusFlagEffect<T>();
			}, 128);
			skillBonusFlagEffect.InitializeSimpleFlagEffect(game, config, entity);
			return skillBonusFlagEffect;
		}

		public static SkillIncreaseRateBonusFlagEffect<T> Get(Game game, string configName, T entity)
		{
			SkillIncreaseRateBonusFlagEffect<T> skillBonusFlagEffect = DisposablePooledObject.Get<SkillIncreaseRateBonusFlagEffect<T>>(delegate
			{
				return new SkillIncreaseRateBonusFlagEffect<T>();
			}, 128);
			skillBonusFlagEffect.InitializeSimpleFlagEffect(game, configName, entity);
			return skillBonusFlagEffect;
		}

		public HouseRole Role
		{
			get
			{
				return this.Config.Role;
			}
		}

		public float Amount
		{
			get
			{
				return this.Config.Amount;
			}
		}

		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			public HouseRole Role;

			public EffectConfig(string configName, string reasonScript, HouseRole role, float amount)
			: base(configName, "<av>{Amount}%</av> to " + role.ToString() + " skill increase rate", reasonScript, amount)
			{
				this.Role = role;
			}
		}

		/// <summary>
		/// Private, so callers must go through Get and the pool.
		/// </summary>
		private SkillIncreaseRateBonusFlagEffect()
		{
		}
	}
}
