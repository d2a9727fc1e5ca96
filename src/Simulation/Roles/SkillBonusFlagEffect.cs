/*
 * A pooled flag effect that gives one character a skill bonus. Only the config name and the
 * character are persisted. The bonus amounts come from an EffectConfig resolved through Parameters
 * when Initialize runs, so Initialize must run before any accessor or description is used. Added
 * and Removed register the effect with the character's CharacterRoles component, which reads it
 * through the ISkillBonus accessors. The two description methods format the signed amount from the
 * config.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
    class SkillBonusFlagEffect : DisposablePooledObject, IFlagEffect, IPersistable, ISkillBonus, IInitializable
    {
        /// <summary>
        /// Holds the settings for one named bonus. The role constructor targets a single skill. The
        /// roleless constructor leaves Role at its default and marks the bonus as applying to all
        /// skills.
        /// </summary>
        public class EffectConfig
        {
			public readonly bool IsRoleSensitive;
			public readonly HouseRole Role;
			public readonly float Amount;
            public bool IsPercentage;
            public readonly string ReasonScript;

            public EffectConfig(HouseRole role, float amount, bool isPercentage, string reasonScript)
            {
                IsRoleSensitive = true;
                Role = role;
                Amount = amount;
                IsPercentage = isPercentage;
                ReasonScript = reasonScript;
            }

            public EffectConfig(float amount, bool isPercentage, string reasonScript)
            {
                IsRoleSensitive = false;
                Amount = amount;
                IsPercentage = isPercentage;
                ReasonScript = reasonScript;
            }
		}

		/// <summary>
		/// Only the config name is saved; the config object itself is looked up again on
		/// initialization after loading.
		/// </summary>
		[PersistableField]
		private string ConfigName;
		[PersistableField]
		private Character Character;

		private Game Game;
		private EffectConfig Config;

		/// <summary>
		/// Takes an instance from the pool, sets the persisted fields first, then initializes it,
		/// because Initialize resolves Config from ConfigName.
		/// </summary>
		public static SkillBonusFlagEffect Get(Game game, Character character, string configName)
		{
			var effect = DisposablePooledObject.Get<SkillBonusFlagEffect>(() => new SkillBonusFlagEffect());
			effect.Character = character;
			effect.ConfigName = configName;
			((IInitializable)effect).Initialize(game);
			return effect;
		}

		#region Component accessors

        public bool IsRoleSensitive { get { return Config.IsRoleSensitive; } }
		public HouseRole Role { get { return Config.Role; } }
		public float Amount { get { return Config.Amount; } }
        public bool IsPercentage { get { return Config.IsPercentage; } }

		#endregion

		protected SkillBonusFlagEffect()
		{
		}

		/// <summary>
		/// Clears the references so a pooled instance does not keep the game, the character or the
		/// config alive. ConfigName is left as is and is overwritten by the next Get.
		/// </summary>
		protected override void OnRelease()
		{
			Game = null;
			Character = null;
			Config = null;
		}

		void IInitializable.Initialize(Game game)
		{
			Game = game;
            Config = Parameters.GetConfig(ConfigName) as EffectConfig;
		}

		public LazyText GetDescription()
		{
            // For example, a role bonus of 10 as a percentage reads "<cv>+10%</cv> to" the
            // character "'s skill in <v>Role</v>". A negative amount gets only its own minus sign,
            // zero gets no sign, and "n0" shows whole numbers only.
            if (IsRoleSensitive)
                return LazyText.Get("<cv>" + (Config.Amount > 0 ? "+" : "") + Config.Amount.ToString("n0") + (IsPercentage ? "%" : "") + "</cv> to ", Character, "'s skill in <v>" + Role.ToString() + "</v>");
            return LazyText.Get("<cv>" + (Config.Amount > 0 ? "+" : "") + Config.Amount.ToString("n0") + (IsPercentage ? "%" : "") + "</cv> to all ", Character, "'s skills");
		}

		public void Added()
		{
			// A character without a CharacterRoles component is skipped, so the bonus then has no
			// effect.
			var roles = Character.Get<CharacterRoles>();
			if (roles != null)
				roles.AddSkillBonus(this);
		}

		public void Removed()
		{
			var roles = Character.Get<CharacterRoles>();
			if (roles != null)
				roles.RemoveSkillBonus(this);
		}

		public LazyText GetReasonDescription()
		{
			// The signed amount is followed by the config's reason script, parsed with the
			// character bound as "Character".
			var text = LazyText.Get("<cv>" + (Config.Amount > 0 ? "+" : "") + Config.Amount.ToString("n0") + (IsPercentage ? "%" : "") + "</cv> ");
			text.Append(Game.ParsingManager.AppendParsedText(Config.ReasonScript, "Character", Character));
			return text;
		}
	}
}
