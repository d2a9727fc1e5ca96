/*
 * Story effect that makes the character linked as "Ruler" rebel against their master, using leader
 * rebellion for faction leaders and ruler rebellion otherwise. As a moral act generator it reports
 * the matching rebellion crime, passing the ruler first and their master second.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Creator.Effects
{
	internal class DoRulerRebellionEffect : DoPoliticsDomEffect, IMoralActGenerator
	{
		public DoRulerRebellionEffect()
		{
			AddFixedChild(RulerLink = new Link<Character>("Ruler"));
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			Character ruler = RulerLink.Get();

			// Skips the rebellion if no character is linked or the linked character no longer
			// holds a ruler role.
			if (ruler == null || !ruler.IsRuler())
			{
				return;
			}

			if (ruler.IsLeader())
			{
				PoliticsDom.LeaderRebellion.Rebel(ruler);
			}
			else
			{
				PoliticsDom.RulerRebellion.Rebel(ruler);
			}
		}

		public override string GetDescriptionScript()
		{
			if (!RulerLink.HasValue)
			{
				return null;
			}

			return RulerLink.GetDescriptionScript() + " rebels";
		}

		// We generate all the appropriate RulerRebellion or LeaderRebellion crimes so other characters can see
		// that have rebelled.
		public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
		{
			Character ruler = RulerLink.Get();

			// Unlike the deposition effect, outcomes are reported only when the acting character
			// is the rebelling ruler.
			if (actor != ruler || !ruler.IsRuler())
			{
				return;
			}

			Character master = CoreDom.Traversal.GetMaster(ruler);

			// With no master there is no one being rebelled against, so no outcomes are added.
			if (master == null)
			{
				return;
			}

			if (ruler.IsLeader())
			{
				// The crime is cast to MoralActFactory to call its three-argument GetOutcomes; the
				// same cast is used in the non-leader branch.
				outcomeList.AddRange(((MoralActFactory)PoliticsDom.LeaderRebellion.LeaderRebellionCrime).GetOutcomes(ruler, master, null));
			}
			else
			{
				outcomeList.AddRange(((MoralActFactory)PoliticsDom.RulerRebellion.RulerRebellionCrime).GetOutcomes(ruler, master, null));
			}
		}

		#region Private Fields

		private Link<Character> RulerLink;

		#endregion
	}
}
