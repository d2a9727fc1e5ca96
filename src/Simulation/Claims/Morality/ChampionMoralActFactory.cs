/*
 * Builds the moral acts for championing a claim. When a character would press its own claim, the
 * first claim-pressing factory able to press it directly supplies the acts. When another character
 * would press it, the demand crime supplies them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Morality
{
	internal class ChampionMoralActFactory : MoralActFactory
	{
		private readonly ClaimsDom ClaimsDom;

		public ChampionMoralActFactory(Game game)
			: base(game)
		{
			ClaimsDom = Game.Domains.Get<ClaimsDom>();
		}

		public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary)
		{
			object value = null;
			// A missing dictionary, a missing "Claim" key or a value that is not a Claim all leave
			// the claim null.
			parameterDictionary?.TryGetValue("Claim", out value);
			return GetMoralActs(actor, targetCharacter, value as Claim);
		}

		public IEnumerable<MoralAct> GetMoralActs(Character offeringCharacter, Character potentiallyPressingCharacter, Claim claim)
		{
			if (offeringCharacter == potentiallyPressingCharacter)
			{
				// The order of ClaimPressingFactoryList matters: only the first factory passing
				// CanPressDirectly is used. If no factory passes, the method returns no acts.
				foreach (IClaimPressingActionFactory claimPressingFactory in ClaimsDom.ClaimPressingFactoryList)
				{
					if (claimPressingFactory.CanPressDirectly(offeringCharacter, claim))
					{
						return claimPressingFactory.GetChampionMoralActs(offeringCharacter, claim);
					}
				}
			}
			else
			{
				return ClaimsDom.PressClaimDemand.DemandCrime.GetMoralActs(offeringCharacter, potentiallyPressingCharacter, claim);
			}
			return Enumerable.Empty<MoralAct>();
		}
	}
}
