/*
 * Defines a pooled, ranged flag effect that adds a percentage to a house's fleet strength, along
 * with its config and the modifier it hands out. Both Get overloads take an instance from a pool
 * sized 128 and initialize it either from a config name or from a config object.
 * GetFleetStrengthModifier builds a FleetStrengthModifier from the effect's game, config and star
 * system. The modifier persists only the config name and system, and Initialize looks the config
 * up again by name after loading.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.HouseFleetStrengthFlagEffect
{
	class HouseFleetStrengthRangedFlagEffect : SimpleRangedFlagEffect<HouseFleetStrengthRangedFlagEffect.EffectConfig>
	{
		public class				EffectConfig : SimpleRangedFlagEffectConfigWithAmount
		{
			/// <summary>
			/// The flag scripts come from fixed parameter keys, so configs of this type differ only
			/// in name, reason, amount and range.
			/// </summary>
			public				EffectConfig(string configName, string reasonScript, float amount, int range)
				: base(configName, Parameters.GetString("Military.HouseFleetStrengthRangedFlagEffect.FlagScript", true), Parameters.GetString("Military.HouseFleetStrengthRangedFlagEffect.FlagScript.Short", true), reasonScript, amount, range)
			{
			}
		}

		public class				FleetStrengthModifier : IFleetStrengthModifier, ITextAppendable, IPersistable, IInitializable, IDynamicFleetStrengthModifier
		{
			#region Fields
			private Game Game;
			private EffectConfig Config;

			[PersistableField]
			private string ConfigName;
			[PersistableField]
			private StarSystem StarSystem;
			#endregion

			#region Properties
			public float			Bonus
			{
				// Amount is a whole percentage, so an Amount of 15 gives a Bonus of 0.15; AppendTo
				// multiplies it back by 100 to show it as 15%.
				get { return this.Config.Amount / 100.0f; }
			}
			public LazyText			Description
			{
				get
				{
					return this.Game.GetText("Military.HouseFleetStrengthFlagEffect.FlagScript.FleetModifier.Description",
						"Reason", this.Game.ParsingManager.AppendParsedText(this.Config.ReasonScript, "StarSystem", this.StarSystem));
				}
			}
			#endregion

			public void				AppendTo(LazyText text, TextContext context)
			{
				text.AppendColorCodedSigned(this.Bonus * 100.0f, 0, "%").Append(" ", this.Description);
			}
			#region Initialization
			public					FleetStrengthModifier(Game game, EffectConfig config, StarSystem starSystem)
			{
				this.Game = game;
				this.Config = config;
				this.StarSystem = starSystem;
				this.ConfigName = config.ConfigName;
			}
			public void				Initialize(Game game)
			{
				this.Game = game;
				// Config becomes null if no config has this name or it is of another type, since
				// the as cast yields null.
				this.Config = Parameters.GetConfig(this.ConfigName) as EffectConfig;
			}
			#endregion
		}

		public static HouseFleetStrengthRangedFlagEffect	Get(Game game, string configName, StarSystem starSystem)
		{
			HouseFleetStrengthRangedFlagEffect effect = DisposablePooledObject.Get(() => { return new HouseFleetStrengthRangedFlagEffect(); }, 128);

			effect.InitializeSimpleFlagEffect(game, configName, starSystem);

			return effect;
		}
		public static HouseFleetStrengthRangedFlagEffect	Get(Game game, EffectConfig config, StarSystem starSystem)
		{
			HouseFleetStrengthRangedFlagEffect effect = DisposablePooledObject.Get(() => { return new HouseFleetStrengthRangedFlagEffect(); }, 128);

			effect.InitializeSimpleFlagEffect(game, config, starSystem);

			return effect;
		}

		#region Constructors
		public				HouseFleetStrengthRangedFlagEffect()
		{
		}
		#endregion

		public IFleetStrengthModifier GetFleetStrengthModifier()
		{
			return new FleetStrengthModifier(this.Game, this.Config, this.Entity);
		}
	}
}
