/*
 * A pooled flag effect that adds a fixed bonus to one house's score in one HouseRole, taking the
 * role, amount and reason script from a named EffectConfig. Only the config name and the house are
 * persisted, and Initialize restores Game and Config from them. Added and Removed register and
 * unregister the effect with the house's HouseAreaScores, which reads Role and Amount through the
 * two properties.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
	internal class HouseScoreBonusFlagEffect
		: DisposablePooledObject
		, IFlagEffect
		, IPersistable
		, IInitializable
	{
		[PersistableField]
		private string ConfigName;
		[PersistableField]
		private House House;

		private Game Game;
		private EffectConfig Config;

		public static HouseScoreBonusFlagEffect Get(Game game, House house, string configName)
		{
			var effect = Get<HouseScoreBonusFlagEffect> (() => new HouseScoreBonusFlagEffect (), 128);
			effect.House = house;
			// ConfigName has to be set before Initialize runs, because Initialize looks the config
			// up by that name.
			effect.ConfigName = configName;
			((IInitializable)effect).Initialize (game);
			return effect;
		}

		private HouseScoreBonusFlagEffect()
			: base ()
		{}

		#region IInitializable implementation

		void IInitializable.Initialize (Game game)
		{
			Game = game;
			Config = Parameters.GetConfig (ConfigName) as EffectConfig;
		}

		#endregion

		#region implemented abstract members of DisposablePooledObject

		protected override void OnRelease ()
		{
			Game = null;
			House = null;
			Config = null;
		}

		#endregion

		public HouseRole Role { get { return Config.Role; } }
		public float Amount { get { return Config.Amount; } }

		public LazyText GetDescription()
		{
			// An Amount of 1500 gives "+1,500" under a culture that groups digits with commas; a
			// negative amount carries its own minus sign, and 0 gets no sign.
			return LazyText.Get ("<cv>" + (Config.Amount > 0f ? "+" : "") + Config.Amount.ToString ("n0") + "</cv> to ",
				House, "'s score in <v>" + Role.ToString () + "</v>");
		}

		public void Added()
		{
			var effects = House.Get<HouseAreaScores> ();
			// A house without HouseAreaScores is left unchanged.
			if (effects != null)
				effects.AddScoreBonus (this);
		}

		public void Removed()
		{
			var effects = House.Get<HouseAreaScores> ();
			if (effects != null)
				effects.RemoveScoreBonus (this);
		}

		public LazyText GetReasonDescription()
		{
			var text = LazyText.Get();
			text.Append (Game.ParsingManager.AppendParsedText (Config.ReasonScript, "House", House));
			return text;
		}

		public class EffectConfig
		{
			public readonly HouseRole Role;
			public readonly float Amount;
			public readonly string ReasonScript;

			public EffectConfig(HouseRole role, float amount, string reasonScript)
			{
				Role = role;
				Amount = amount;
				ReasonScript = reasonScript;
			}
		}
	}
}
