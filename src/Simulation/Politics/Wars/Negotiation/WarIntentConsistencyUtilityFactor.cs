/*
 * A negotiation factor that penalises ending a war the character's faction started recently. AddTo
 * stores the war that GetValue reads, so AddTo must run first, and each call replaces the stored
 * war.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Negotiation
{
	internal class WarIntentConsistencyUtilityFactor : UtilityFactor
	{
		private War WarThatWillEnd;

		public WarIntentConsistencyUtilityFactor(Game game) : base(game, "Let's let this war run its course")
		{
		}

		/// <summary>
		/// Only the current leader of the attacking faction is affected. Ticks since the war
		/// started map from 0 to 4 onto -500 to 0, so 0 ticks gives -500, 2 ticks give -250, and 4
		/// or more give 0.
		/// </summary>
		public override float GetValue(Character character)
		{
			if (character.IsCurrent() && character.IsLeader())
			{
				var faction = character.GetFaction();
				if (WarThatWillEnd.AttackingFaction == faction)
					return ExtraMath.LinearMapClamp(Game.Galaxy.CurrentTime.Tick - WarThatWillEnd.StartedTick, 0, 4, -500,
					                                0);
			}
			return 0; // Don't care!
		}

		public void AddTo(IList<IUtilityFactor> factorList, War warThatWillEnd)
		{
			WarThatWillEnd = warThatWillEnd;
			factorList.Add(this);
		}
	}
}
