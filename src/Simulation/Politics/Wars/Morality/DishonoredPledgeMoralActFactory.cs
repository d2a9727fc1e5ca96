using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Morality {
	internal class DishonoredPledgeMoralActFactory : MoralActFactory {
		private static readonly ILog Log = LogManager.GetLogger( typeof( DishonoredPledgeMoralActFactory ) );
		
		public DishonoredPledgeMoralActFactory( Game game ) : base( game ) {
		}

		public override IEnumerable<MoralAct> GetMoralActs( Character actor, Character targetCharacter,
			Dictionary<string, object> parameterDictionary ) {
			object championedClaimValue = null;
			parameterDictionary?.TryGetValue( "ChampionedClaim", out championedClaimValue );
			Claim championedClaim = championedClaimValue as Claim;

			object installedRulerValue = null;
			parameterDictionary?.TryGetValue( "InstalledRuler", out installedRulerValue );
			Character installedRuler = installedRulerValue as Character;

			return this.GetMoralActs( actor, targetCharacter, championedClaim, installedRuler );
		}

		public IEnumerable<MoralAct> GetMoralActs( Character attackingLeader, Character defendingLeader,
			Claim championedClaim, Character installedRuler ) {

			// Only a character claim whose claimant was not installed counts; any other claim, or
			// none, yields no act.
			if (championedClaim is CharacterClaim cc && cc.Claimant != installedRuler) {
				// We championed a claim, but didn't give it to the claimant. This is a crime
				var act = new MoralAct(
					this.Game,
					"Politics.Wars.SystemConquered.ShamWarCrime",
					MoralActType.Crime,
					attackingLeader,
					defendingLeader );

				// First, mitigate the crime by how much we were pretending to try and honor the claim
				act.AddMoralRule( new MoralRule( this.Game,
					"Politics.Wars.SystemConquered.ShamWarCrimeMoralRule",
					-1 * cc.CrimeMitigationStrength ) );

				// Then, apply any sort of kinship moral bonus from declaring war anyway
				new KinshipMoralRuleFactory( this.Game,
						-1 * cc.CrimeMitigationStrength )
					.ApplyIfRelevant( act, null );
				
				// The sham war act is yielded first, before the act toward the passed-over
				// claimant.
				yield return act;

				// A strong enough pledge also wrongs the claimant who was passed over
				if (cc.CrimeMitigationStrength > 2) {
					var dishonoredPledgeAct = new MoralAct(
						this.Game,
						"Politics.Wars.SystemConquered.DishonoredPledgeCrime",
						MoralActType.Crime,
						attackingLeader,
						cc.Claimant );

					// mitigate the crime by how much we were pretending to try and honor the claim
					dishonoredPledgeAct.AddMoralRule(
						new MoralRule( this.Game,
							"Politics.Wars.SystemConquered.DishonoredPledgeCrimeMoralRule",
							-1 * ( cc.CrimeMitigationStrength - 2 ) ) );

					// Then, apply any sort of kinship moral bonus from declaring war anyway
					new KinshipMoralRuleFactory( this.Game,
							-1 * ( cc.CrimeMitigationStrength - 2 ) )
						.ApplyIfRelevant( dishonoredPledgeAct, null );
					
					yield return dishonoredPledgeAct;
				}
			}
		}
	}
}
