/*
 * Scores how much one character has on another. GetValue sums the Severity of every secret in the
 * first character's SecretList that names the target as a perpetrator. It can be restricted to
 * secrets whose victims include a given character or that character's normal-or-closer kin. The
 * context keys passed to the constructor select the three characters, and GetName builds a
 * matching label.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.AI
{
	internal class IsSecretConspiratorCalc : CalculationNode
	{
		private readonly string CharMKey;
		private readonly string TargetCharMKey;
		private readonly string VictimMKey;
		private readonly KinshipDom KinshipDom;

		/// <param name="charMKey">Character to test if he knows any secret</param>
		/// <param name="targetCharMKey">Target character that must be a perpetrator of those secrets "charMKey" knows</param>
		/// <param name="victimMKey">If specified, the victim's health determines the output</param>
		public IsSecretConspiratorCalc(Game game, string charMKey, string targetCharMKey, string victimMKey = null)
			: base(game)
		{
			this.CharMKey = charMKey;
			this.TargetCharMKey = targetCharMKey;
			this.VictimMKey = victimMKey;
			this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
		}

		public override LazyText GetName(Dictionary<string, object> context)
		{
			var retval = LazyText.Get("Is ", context.GetCharacter(this.CharMKey), " secret conspirator of ", context.GetCharacter(this.TargetCharMKey), "?");
			if (this.VictimMKey != null)
				retval.Append(" (and ", context.GetCharacter(this.VictimMKey), " or relatives are victim) ");
			retval.Append("[severity sum]");
			return retval;
		}

		public override float GetValue(Dictionary<string, object> context)
		{
			var charA = context.GetCharacter(this.CharMKey);
			if (charA != null)
			{
				var charASecrets = charA.Get<CharacterSecrets>();
				if (charASecrets != null)
				{
					var charB = context.GetCharacter(this.TargetCharMKey);
					// When a victim key is configured but resolves to no character, the victim
					// filter is dropped and the unfiltered sum is returned.
					var victim = this.VictimMKey == null ? null : context.GetCharacter(this.VictimMKey);

					// Example: secrets of severity 1 and 2, both perpetrated by charB, give 3.
					// With a victim set, a secret counts only if one of its victims is that victim
					// or their close kin.
					if (victim == null)
						return charASecrets.SecretList.Where(s => s.PerpetratorList.Contains(charB)).Sum(s => s.Severity);
					else
						return charASecrets.SecretList.Where(s => s.PerpetratorList.Contains(charB) &&
							s.Victims.Any(v => v == victim || this.KinshipDom.AreNormalOrCloserKin(v, victim))
						).Sum(s => s.Severity);
				}
			}
			// A missing first character, or one without a CharacterSecrets component, scores 0.
			return 0;
		}
	}
}
