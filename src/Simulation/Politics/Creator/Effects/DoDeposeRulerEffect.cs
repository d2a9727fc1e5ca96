/*
 * Story effect that deposes the character linked as "Ruler". It chooses the faction-leader path
 * when the ruler leads a faction and the system-ruler path otherwise. As a moral act generator it
 * reports the matching crime outcomes, naming the ruler's master as the one committing the
 * deposition.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Creator.Effects
{
	internal class DoDeposeRulerEffect : DoPoliticsDomEffect, IMoralActGenerator
	{
		public DoDeposeRulerEffect()
		{
			AddFixedChild(RulerLink = new Link<Character>("Ruler"));
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			Character ruler = RulerLink.Get();

			// Does nothing if no character is linked or the linked character no longer holds a
			// ruler role when the effect runs.
			if (ruler == null || !ruler.IsRuler())
			{
				return;
			}

			if (ruler.IsLeader())
			{
				// A leader is deposed through their faction, while any other ruler is deposed
				// through their home system.
				PoliticsDom.DeposeLeader.Do(ruler.GetFaction(), true, null);
			}
			else
			{
				PoliticsDom.DeposeRuler.Do(ruler.GetHomeSystem(), true, null);
			}
		}

		public override string GetDescriptionScript()
		{
			// With no ruler linked there is nothing to describe, so null is returned.
			if (!RulerLink.HasValue)
			{
				return null;
			}

			return RulerLink.GetDescriptionScript() + "'s master attempts to depose them";
		}
		
		// We generate all the appropriate DeposedRulerCrime or DeposedLeaderCrime outcomes for the
		// ruler's master.
		public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
		{
			Character ruler = RulerLink.Get();

			// Uses the same ruler check as Do, so outcomes are reported only for a deposition that
			// Do would carry out; the actor argument is not consulted.
			if (ruler == null || !ruler.IsRuler())
			{
				return;
			}

			Character master = CoreDom.Traversal.GetMaster(ruler);

			// A ruler without a master has no one to charge with the deposition, so no outcomes
			// are added.
			if (master == null)
			{
				return;
			}

			if (ruler.IsLeader())
			{
				outcomeList.AddRange(PoliticsDom.DeposeLeader.DeposedLeaderCrime.GetOutcomes(master, ruler, null,
					false));
			}
			else
			{
				outcomeList.AddRange(PoliticsDom.DeposeRuler.DeposedRulerCrime.GetOutcomes(master, ruler, null, false,
					false));
			}
		}

		#region Private Fields

		private Link<Character> RulerLink;

		#endregion
	}
}
