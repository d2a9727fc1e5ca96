/*
 * Story property over a pair of factions that reads the AI stance the second argument holds toward
 * the first argument. The value comes from the second faction's FactionPoliticsMap, and this is
 * the reverse of the "towards" property, which reads the first argument's map about the second.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Creator
{
	internal class PoliticalStanceFromHeuristicProperty : NumericPropertyOfRelationship<Faction, Faction>
	{
		#region Constructors

		/// <summary>
		/// "Faction" is the name given to the related-faction link, whose description is used in
		/// GetDescriptionScript.
		/// </summary>
		public PoliticalStanceFromHeuristicProperty()
			: base(null, _helpInfo, -1f, 1f, "Faction")
		{
		}

		#endregion

		#region Public/Base Overrides

		protected override float GetValue(Faction targetFaction, Faction faction)
		{
			// A missing faction on either side gives a neutral stance of 0.
			if (targetFaction == null || faction == null)
			{
				return 0;
			}

			// The map belongs to the second argument and is queried about the first argument.
			FactionPoliticsMap politicsMap = faction.Get<FactionPoliticsMap>();

			if (politicsMap == null)
			{
				// A faction without a politics map is treated as neutral.
				return 0;
			}

			return politicsMap.GetHeuristic(targetFaction);
		}

		public override string GetDescriptionScript()
		{
			return "political stance from " + Link.GetDescriptionScript();
        }

		#endregion

		#region Private Fields

		private static string _helpInfo =
            @"This is a heuristic of whether the given faction is trying to befriend/ally with 
this faction (1), is trying to attack/exploit it (-1), or somewhere in between.

Note that it's perfectly possible for a faction to be trying to befriend/ally an
enemy that is too powerful to oppose, or to be trying to attack/exploit a weak 
'friend' that is ripe for the taking.";
        #endregion
	}
}
