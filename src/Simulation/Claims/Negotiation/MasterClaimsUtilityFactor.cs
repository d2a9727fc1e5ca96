/*
 * Scores, for negotiation, how a character's faction's master claims differ between the masked
 * claim list and the faction's actual master claims, and describes that change in text. GetValue
 * sums the masked claims and subtracts GetPrototypicalUtility, which sums the real ones, both at
 * 15 per strength step. AppendName compares real and masked strengths claim by claim.
 */
using System.Runtime.CompilerServices;
using log4net;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Negotiation
{
	internal class MasterClaimsUtilityFactor : UtilityFactor
	{
		/// <summary>
		/// Utility per unit of claim strength. Both sums use it, so it cancels out when masked and
		/// real claims match.
		/// </summary>
		public const float ValueOfMasterClaimStep = 15f;

		private readonly CoreDom CoreDom;

		public static readonly bool IsTraceDebugEnabled = false;

		private static ILog Log = LogManager.GetLogger(typeof(MasterClaimsUtilityFactor));

		public MasterClaimsUtilityFactor(Game game)
			: base(game, null)
		{
			CoreDom = Game.Domains.Get<CoreDom>();
		}

		public override void AppendName(Character character, LazyText text, TextContext context)
		{
			int direction = 0;
			// The pooled list collects claimed factions whose strength changed and is disposed
			// when the using block ends.
			using (PooledList<Faction> pooledList = PooledList<Faction>.Get(32))
			{
				// The faction comes from the masked traversal. When the faction or its claims
				// component is missing, direction stays 0 and no text is appended.
				Faction faction = CoreDom.MaskedTraversal.GetFaction(character);
				if (faction != null)
				{
					Telmetra.StarDynasties.Engine.Simulation.Claims.Components.FactionClaims factionClaims = faction.Get<Telmetra.StarDynasties.Engine.Simulation.Claims.Components.FactionClaims>();
					if (factionClaims != null)
					{
						for (int i = 0; i < factionClaims.MaskedMasterClaimList.Count; i++)
						{
							ClaimStrength masterAsMasterClaimStrength = factionClaims.GetMasterAsMasterClaimStrength(factionClaims.MaskedMasterClaimList[i].Claimed as Faction);
							ClaimStrength masterAsMasterClaimStrengthMasked = factionClaims.GetMasterAsMasterClaimStrengthMasked(factionClaims.MaskedMasterClaimList[i].Claimed as Faction);
							// Logs only when IsTraceDebugEnabled is true and log4net debug output
							// is on.
							if (IsTraceDebugEnabled && Log.IsDebugEnabled)
							{
								Log.Debug("Master Claim on " + factionClaims.MaskedMasterClaimList[i].Claimed?.ToString() + " (" + masterAsMasterClaimStrength + " -> " + masterAsMasterClaimStrengthMasked + ")");
							}
							if (masterAsMasterClaimStrength != masterAsMasterClaimStrengthMasked)
							{
								pooledList.Add(factionClaims.MaskedMasterClaimList[i].Claimed as Faction);
							}
							// A real strength above the masked one counts as a weakening.
							// Direction is 0 for no change, -1 for only weakenings, 1 for only
							// strengthenings and -2 for mixed changes. Example: a weakening sets
							// -1, and a later strengthening sees -1 and sets -2. Once -2, it stays
							// -2 whatever follows.
							if (masterAsMasterClaimStrength > masterAsMasterClaimStrengthMasked)
							{
								direction = ((direction == 0 || direction == -1) ? (-1) : (-2));
							}
							else if (masterAsMasterClaimStrength < masterAsMasterClaimStrengthMasked)
							{
								direction = ((direction == 0 || direction == 1) ? 1 : (-2));
							}
						}
					}
				}
				if (direction == -1)
				{
					// Adds a plural "s" unless exactly one faction changed; the factions are
					// joined with commas and "and".
					text.Append("Weakened master claim" + ((pooledList.Count == 1) ? "" : "s") + " to ").AppendCoordinateStructure(pooledList, "and", ",");
				}
				else if (direction == 1)
				{
					text.Append("Strengthened master claim" + ((pooledList.Count == 1) ? "" : "s") + " to ").AppendCoordinateStructure(pooledList, "and", ",");
				}
				else if (direction == -2)
				{
					// Mixed changes name only the faction itself, not the claimed factions.
					text.Append("Changes to master claims of ", faction);
				}
			}
		}

		public override float GetValue(Character character)
		{
			float value = 0f;
			Faction faction = CoreDom.MaskedTraversal.GetFaction(character);
			if (faction != null)
			{
				Telmetra.StarDynasties.Engine.Simulation.Claims.Components.FactionClaims factionClaims = faction.Get<Telmetra.StarDynasties.Engine.Simulation.Claims.Components.FactionClaims>();
				if (factionClaims != null)
				{
					for (int i = 0; i < factionClaims.MaskedMasterClaimList.Count; i++)
					{
						value += (float)factionClaims.MaskedMasterClaimList[i].Strength * ValueOfMasterClaimStep;
					}
				}
			}
			// Example: masked strengths 2 and 1 give 45 and a real strength of 2 gives 30, so the
			// value is 15. With no faction on either side the value is 0.
			return value - GetPrototypicalUtility(character);
		}

		public float GetPrototypicalUtility(Character character)
		{
			float value = 0f;
			// Uses the character's own faction, not the masked traversal, and reads
			// MasterAsMasterClaims rather than the masked list.
			Telmetra.StarDynasties.Engine.Simulation.Claims.Components.FactionClaims factionClaims = character.GetFaction()?.Get<Telmetra.StarDynasties.Engine.Simulation.Claims.Components.FactionClaims>();
			if (factionClaims != null)
			{
				foreach (MasterClaim masterAsMasterClaim in factionClaims.MasterAsMasterClaims)
				{
					value += (float)masterAsMasterClaim.Strength * ValueOfMasterClaimStep;
				}
			}
			return value;
		}
	}
}
