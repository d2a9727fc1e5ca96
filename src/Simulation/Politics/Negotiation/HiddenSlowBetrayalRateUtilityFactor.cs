/*
 * Hidden utility factor that returns -1000 to block a character from switching sides right after a
 * related event, and 0 otherwise. AddTo stores the source faction on the instance and adds the
 * instance itself to the list. When no source faction has been set, the value is always 0.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
	class HiddenSlowBetrayalRateUtilityFactor : UtilityFactor
	{
		private Faction SourceFaction;

		public HiddenSlowBetrayalRateUtilityFactor(Game game)
			: base(game, null)
		{
		}

		public override void AppendName(Character character, LazyText text, TextContext context)
		{
			text.Append("No Immediate Flip Flop");
		}

		public override float GetValue(Character character)
		{
			if (SourceFaction != null)
			{
				var factionComponent = SourceFaction.Get<FactionPolitics>();
				if (factionComponent != null)
				{
					// The check uses exact equality, so it applies only on the same tick. For
					// example, a betrayal at tick 120 gives -1000 at tick 120 but nothing at tick
					// 121.
					if (factionComponent.LastBetrayalAgainstTick == Game.Galaxy.CurrentTime.Tick || factionComponent.LastRebellionAgainstTick == Game.Galaxy.CurrentTime.Tick)
						return -1000;
				}

				// This check runs even when the faction has no FactionPolitics component.
				var characterComponent = character.Get<CharacterPolitics>();
				// With >=, a change of allegiance on the current tick already counts.
				if (characterComponent != null && characterComponent.LastChangedAllegianceTick >= Game.Galaxy.CurrentTime.Tick)
					return -1000;
			}
			return 0;
		}

		public void AddTo(IList<IUtilityFactor> factorList, Faction sourceFaction)
		{
			SourceFaction = sourceFaction;
			factorList.Add(this);
		}
	}
}
