/*
 * A rebellion risk factor built from quell-unrest assignments that target a star system from up to
 * three houses: the ruling house, the faction's leading house and the faction's archon house.
 * GetProbability adds a scaled contribution for each assignment found, leaving out the leading
 * house for capital systems and the archon house for master factions. The reason text names the
 * head of the assigning house when exactly one counted assignment exists and uses a generic text
 * otherwise. The description lists every counted queller head. All lookups go through
 * GetAssignment, which returns a house's first active assignment aimed at the system.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
	internal class QuellUnrestRebellionFactor : IRebellionRiskFactor
	{
		public QuellUnrestRebellionFactor(Game game)
		{
			Game = game;
		}

		public bool IsValid(StarSystem starSystem)
		{
			// IsValid uses neither the capital nor the master-faction exclusion that applies
			// below, so it is true whenever any of the three houses has a matching assignment.
			return GetAssignment(starSystem.RulingHouse, starSystem) != null || GetAssignment(starSystem.Faction.GetLeadingHouse(), starSystem) != null || GetAssignment(starSystem.Faction.GetArchonHouse(), starSystem) != null;
		}

		public float GetProbability(StarSystem starSystem)
		{
			float probability = 0f;
			QuellUnrestAssignment rulingHouseAssignment = GetAssignment(starSystem.RulingHouse, starSystem);
			if (rulingHouseAssignment != null)
			{
				// Each rate is scaled by 0.01, so a rate of 20 adds 0.2 to the result.
				probability += rulingHouseAssignment.GetUnrestChangeRate(rulingHouseAssignment.CalculateEffectiveness(null, "")) * 0.01f;
			}
			// For a capital system, the leading house's assignment adds nothing.
			if (!starSystem.IsCapitalSystem())
			{
				QuellUnrestAssignment leadingHouseAssignment = GetAssignment(starSystem.Faction.GetLeadingHouse(), starSystem);
				if (leadingHouseAssignment != null)
				{
					probability += leadingHouseAssignment.GetUnrestChangeRate(leadingHouseAssignment.CalculateEffectiveness(null, "")) * 0.01f;
				}
			}
			// The archon house's assignment counts only when the system's faction is not a master
			// faction.
			if (!starSystem.Faction.IsMasterFaction())
			{
				QuellUnrestAssignment archonHouseAssignment = GetAssignment(starSystem.Faction.GetArchonHouse(), starSystem);
				if (archonHouseAssignment != null)
				{
					probability += archonHouseAssignment.GetUnrestChangeRate(archonHouseAssignment.CalculateEffectiveness(null, "")) * 0.01f;
				}
			}
			return probability;
		}

		public LazyText GetShownReason(StarSystem starSystem)
		{
			QuellUnrestAssignment rulingHouseAssignment = GetAssignment(starSystem.RulingHouse, starSystem);
			// These use the same exclusions as GetProbability, so the reason matches what was
			// counted.
			QuellUnrestAssignment leadingHouseAssignment = starSystem.IsCapitalSystem() ? null : GetAssignment(starSystem.Faction.GetLeadingHouse(), starSystem);
			QuellUnrestAssignment archonHouseAssignment = starSystem.Faction.IsMasterFaction() ? null : GetAssignment(starSystem.Faction.GetArchonHouse(), starSystem);
			QuellUnrestAssignment quellUnrestAssignment = null;
			// Exactly one counted assignment chooses the solo text; two or three leave this null.
			if (rulingHouseAssignment != null && leadingHouseAssignment == null && archonHouseAssignment == null)
			{
				quellUnrestAssignment = rulingHouseAssignment;
			}
			else if (rulingHouseAssignment == null && leadingHouseAssignment != null && archonHouseAssignment == null)
			{
				quellUnrestAssignment = leadingHouseAssignment;
			}
			else if (rulingHouseAssignment == null && leadingHouseAssignment == null && archonHouseAssignment != null)
			{
				quellUnrestAssignment = archonHouseAssignment;
			}
			if (quellUnrestAssignment != null)
			{
				return Game.GetText("Unrest.QuellUnrestRebellionFactor.ShownReason.Solo", "Character", quellUnrestAssignment.House.GetCurrentHead());
			}
			// Reached for two or three assignments, and also when none is counted.
			return LazyText.Get(Parameters.GetString("Unrest.QuellUnrestRebellionFactor.ShownReason.Multiple"));
		}

		public LazyText GetDescription(StarSystem starSystem)
		{
			QuellUnrestAssignment rulingHouseAssignment = GetAssignment(starSystem.RulingHouse, starSystem);
			QuellUnrestAssignment leadingHouseAssignment = starSystem.IsCapitalSystem() ? null : GetAssignment(starSystem.Faction.GetLeadingHouse(), starSystem);
			QuellUnrestAssignment archonHouseAssignment = starSystem.Faction.IsMasterFaction() ? null : GetAssignment(starSystem.Faction.GetArchonHouse(), starSystem);
			// Capacity 3, one slot for each possible house; the list goes back to the pool when
			// the using block ends.
			using (PooledList<Character> quellerHeadList = PooledList<Character>.Get(3))
			{
				if (rulingHouseAssignment != null)
				{
					quellerHeadList.Add(rulingHouseAssignment.House.GetCurrentHead());
				}
				if (leadingHouseAssignment != null)
				{
					quellerHeadList.Add(leadingHouseAssignment.House.GetCurrentHead());
				}
				if (archonHouseAssignment != null)
				{
					quellerHeadList.Add(archonHouseAssignment.House.GetCurrentHead());
				}
				return Game.GetText("Unrest.QuellUnrestRebellionFactor.Description", "QuellList", quellerHeadList, "StarSystem", starSystem);
			}
		}

		/// <summary>
		/// Returns null for a null house or system, or for a house without a HouseAssignment
		/// component; when several assignments match, the first in the list wins.
		/// </summary>
		private QuellUnrestAssignment GetAssignment(House house, StarSystem starSystem)
		{
			if (house != null && starSystem != null)
			{
				HouseAssignment houseAssignment = house.Get<HouseAssignment>();
				if (houseAssignment != null)
				{
					for (int i = 0; i < houseAssignment.ActiveAssignmentList.Count; i++)
					{
						QuellUnrestAssignment quellUnrestAssignment = houseAssignment.ActiveAssignmentList[i] as QuellUnrestAssignment;
						if (quellUnrestAssignment != null && quellUnrestAssignment.TargetSystem == starSystem)
						{
							return quellUnrestAssignment;
						}
					}
				}
			}
			return null;
		}

		private readonly Game Game;
	}
}
