/*
 * A calculation-tree node that scores 1 when two factions, looked up in the evaluation context by
 * their keys, are at war with each other, and 0 otherwise. The war domain is fetched once at
 * construction and reused on every evaluation.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.AI
{
	internal class IsAtWarWithCalc : CalculationNode
	{
		private readonly string FactionMKey;
		private readonly string TargetFactionMKey;
		private readonly WarDom WarsDom;

		public IsAtWarWithCalc( Game game, string factionMKey, string targetFactionMKey )
			: base( game )
		{
			FactionMKey = factionMKey;
			TargetFactionMKey = targetFactionMKey;
			WarsDom = Game.Domains.Get<WarDom>();
		}

		public override LazyText GetName( Dictionary<string, object> context )
		{
			return LazyText.Get( "Is ", context.GetFaction( FactionMKey ), " at War with ", context.GetFaction( TargetFactionMKey ), "? [0,1]" );
		}

		public override float GetValue( Dictionary<string, object> context )
		{
			var faction = context.GetFaction( FactionMKey );
			// If either key has no faction in the context, the node returns 0 instead of failing,
			// so unknown factions count as not at war.
			if ( faction == null ) return 0f;
			var targetFaction = context.GetFaction( TargetFactionMKey );
			if ( targetFaction == null ) return 0f;

			if ( !WarsDom.AreAtWar( faction, targetFaction ) ) return 0f;

			return 1f;
		}
	}
}
