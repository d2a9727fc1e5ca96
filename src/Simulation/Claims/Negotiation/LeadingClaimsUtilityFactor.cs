/*
 * Scores and describes changes to the leading claims a character holds on factions, at 25 points
 * per claim strength step. GetValue sums the masked leading claim list and subtracts
 * GetPrototypicalUtility, which sums the unmasked LeadingClaims. AppendName compares masked and
 * unmasked strength per claimed faction to report whether claims were strengthened, weakened or
 * both. A character without a CharacterClaims component yields zero and no text.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Negotiation
{
	class LeadingClaimsUtilityFactor : UtilityFactor
	{
		public const float ValueOfLeadingClaimStep = 25;

		public LeadingClaimsUtilityFactor(Game game) : base(game)
		{
		}

		public override void AppendName(Character character, LazyText text, TextContext context)
		{
			// Once both directions have been seen, the value stays −2, because each later branch
			// only keeps −1 or 1 when it matches.
			int resultType = 0;		// -1 = Weakened, 1 = Strengthened, -2 = both;

			// The pooled list is returned to its pool when the using block ends; 32 is its
			// starting capacity.
			using(var changedFactions = PooledList< Faction >.Get( 32 ))
			{
				var characterClaims = character.Get< CharacterClaims >();

				// Only claims in the masked list are compared, so a claim present only in the
				// unmasked state is not described here.
				if(characterClaims != null)
					for(int i = 0; i < characterClaims.MaskedLeadingClaimList.Count; i++)
					{
						var unmaskedStrength = characterClaims.GetLeadingClaimStrength( characterClaims.MaskedLeadingClaimList[ i ].Claimed as Faction );
						var maskedStrength = characterClaims.GetLeadingClaimStrengthMasked( characterClaims.MaskedLeadingClaimList[ i ].Claimed as Faction );

						if(unmaskedStrength != maskedStrength)
							changedFactions.Add( characterClaims.MaskedLeadingClaimList[ i ].Claimed as Faction );

						if(unmaskedStrength > maskedStrength)
						{
							if(resultType == 0 || resultType == -1)
								resultType = -1;
							else
								resultType = -2;
						}
						else if(unmaskedStrength < maskedStrength)
						{
							if(resultType == 0 || resultType == 1)
								resultType = 1;
							else
								resultType = -2;
						}
					}

				// resultType 0 means no strength differed, and then nothing is appended. One
				// changed faction gives the singular "claim"; more than one gives "claims"
				// followed by the faction list.
				if(resultType == -1)
					text.Append( "Weakened leading claim" + ( changedFactions.Count == 1 ? "" : "s" ) + " to " ).AppendCoordinateStructure( changedFactions );
				else if(resultType == 1)
					text.Append( "Strengthened leading claim" + ( changedFactions.Count == 1 ? "" : "s" ) + " to " ).AppendCoordinateStructure( changedFactions );
				else if(resultType == -2)
					text.Append( "Changes to my leading claims" );
			}
		}


		public override float GetValue(Character character)
		{
			float value = 0;

			var characterClaims = character.Get< CharacterClaims >();
			if(characterClaims != null)
			{
				for(int i = 0; i < characterClaims.MaskedLeadingClaimList.Count; i++)
					value += (int)characterClaims.MaskedLeadingClaimList[ i ].Strength * ValueOfLeadingClaimStep;
			}

			// Example: one masked claim whose strength casts to 2 gives 50; the same claim
			// unmasked at 1 gives 25, so the result is 25.
			return value - GetPrototypicalUtility( character );
		}

		public float GetPrototypicalUtility(Character character)
		{
			float value = 0;
			var claims = character.Get< CharacterClaims >();
			if(claims != null)
			{
				foreach(var leading in claims.LeadingClaims)
					value += (int)leading.Strength * ValueOfLeadingClaimStep;
			}
			return value;
		}
	}
}
