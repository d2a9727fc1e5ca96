/*
 * Scores how a negotiated change to a faction's owning claims on star systems affects that
 * faction's current leader, and describes the change. Each AddTo call replaces the shared
 * ClaimedSystemList and registers this instance, so later GetValue and AppendName calls read
 * whichever systems were set last. Each listed system is worth ten points per claim strength step.
 * The masked strength, which AppendName treats as the new strength, is compared against the
 * unmasked current strength. Characters who are not the leader get no text and a value of zero.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Negotiation
{
	class ChangeOwningClaimUtilityFactor : UtilityFactor
	{
		readonly CoreDom CoreDom;
		/// <summary>
		/// State shared by every call on this instance; AddTo clears and refills it before the
		/// factor is added to a list.
		/// </summary>
		readonly List< StarSystem > ClaimedSystemList = new List< StarSystem >();

		public ChangeOwningClaimUtilityFactor(Game game) : base(game)
		{
			CoreDom = Game.Domains.Get< CoreDom >();
		}

		public override void AppendName(Character character, LazyText text, TextContext context)
		{
			var faction = CoreDom.MaskedTraversal.GetFaction( character );

			// Only the current leader of the character's faction, as seen through the masked
			// traversal, gets a description. This mirrors GetValue, where both sums stay zero for
			// anyone else.
			if(CoreDom.MaskedTraversal.GetCurrentLeader( faction ) != character)
				return;

			// With exactly one system the text names it; with zero or several it falls back to a
			// generic line about the faction's claims.
			if(ClaimedSystemList.Count == 1)
			{
				var newStrength = faction.Get< FactionClaims >().GetOwningClaimStrengthMasked( ClaimedSystemList[ 0 ] );
				var currentStrength = faction.Get< FactionClaims >().GetOwningClaimStrength( ClaimedSystemList[ 0 ] );

				// Relies on ClaimStrength ordering. For example, current Weak and masked Strong
				// gives "Acquire Strong claim on …". A masked strength that is not higher but is
				// Weak gives "weaker"; anything else not higher gives "Lose claim".
				if(currentStrength < newStrength)
				{
					text.Append( "Acquire ", newStrength , " claim on ", ClaimedSystemList[ 0 ] );
				}
				else if(newStrength == ClaimStrength.Weak)
				{
					text.Append( "Claim on ", ClaimedSystemList[ 0 ], " weaker" );
				}
				else
				{
					text.Append( "Lose claim on ", ClaimedSystemList[ 0 ] );
				}
			}
			else
			{
				text.Append( "Credibility of ", faction, "'s claims" );
			}
		}

		public override float GetValue(Character character)
		{
			float newValue = 0;
			var faction = CoreDom.MaskedTraversal.GetFaction( character );

			if(CoreDom.MaskedTraversal.GetCurrentLeader( faction ) == character)
			{
				var factionClaims = faction.Get< FactionClaims >();
				for(int i = 0; i < ClaimedSystemList.Count; i++)
					newValue += (int)factionClaims.GetOwningClaimStrengthMasked( ClaimedSystemList[ i ] ) * 10;
			}

			// Masked sum minus unmasked sum. Example with one system whose masked strength casts
			// to 2 and unmasked to 1: 20 − 10 = 10.
			return newValue - GetValueUnmasked( character );
		}

		public void AddTo(IList< IUtilityFactor > factorList, IList< StarSystem > claimedSystemList)
		{
			// Clearing first makes the list hold only this call's systems.
			ClaimedSystemList.Clear();
			ClaimedSystemList.AddFromList( claimedSystemList );

			factorList.Add( this );
		}

		public void AddTo(IList< IUtilityFactor > factorList, StarSystem claimedSystem)
		{
			ClaimedSystemList.Clear();
			ClaimedSystemList.Add( claimedSystem );

			factorList.Add( this );
		}

		/// <summary>
		/// Unlike GetValue, this is not limited to the leader and is not limited to the listed
		/// systems. It sums ten points per step over every owning claim of the character's faction,
		/// and returns 0 when the faction has no FactionClaims component.
		/// </summary>
		public float GetPrototypicalUtility(Character character)
		{
			float value = 0;
			var claims = character.GetFaction().Get< FactionClaims >();
			if(claims != null)
			{
				foreach(var claim in claims.OwningClaims)
					value += 10 * (int)claim.Strength;
			}
			return value;
		}

		/// <summary>
		/// Same loop as GetValue, but it reads the unmasked strengths, giving the baseline that
		/// GetValue subtracts.
		/// </summary>
		float GetValueUnmasked(Character character)
		{
			float value = 0;
			var faction = CoreDom.MaskedTraversal.GetFaction( character );

			if(CoreDom.MaskedTraversal.GetCurrentLeader( faction ) == character)
			{
				var factionClaims = faction.Get< FactionClaims >();
				for(int i = 0; i < ClaimedSystemList.Count; i++)
					value += (int)factionClaims.GetOwningClaimStrength( ClaimedSystemList[ i ] ) * 10;
			}

			return value;
		}
	}
}
