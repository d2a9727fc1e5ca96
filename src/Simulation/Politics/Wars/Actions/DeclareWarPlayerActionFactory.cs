/*
 * Builds Declare War actions for the player. It makes one for each faction whose current leader
 * the visibility domain reports as known to the player, or one for a given character or house when
 * that character or house leads its faction.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Actions
{
	internal class DeclareWarPlayerActionFactory : PlayerActionFactory
	{
		public DeclareWarPlayerActionFactory(Game game)
			: base(game)
		{ Visibility = Game.Domains.Get<VisibilityDom>(); }

		public override IEnumerable<ICharacterAction> GetActions()
		{
			foreach ( var f in Visibility.GetFactionsWithKnownCurrentLeader(Game.PlayerCharacter) )
			{
				var action = new DeclareWarAction( Game, Game.PlayerCharacter, f );
				yield return action;
			}
		}

		public override IEnumerable<ICharacterAction> GetActions(Character character)
		{
			// A character who is not a leader yields an empty sequence.
			if ( character.IsLeader() )
			{ yield return new DeclareWarAction(Game, Game.PlayerCharacter, character.GetFaction()); }

		}

		public override IEnumerable<ICharacterAction> GetActions(House house)
		{
			if ( house.IsLeading() )
			{ yield return new DeclareWarAction(Game, Game.PlayerCharacter, house.GetFaction()); }
		}

		/// <summary>
		/// Set once in the constructor and used only by the parameterless GetActions to list
		/// candidate factions.
		/// </summary>
		private VisibilityDom Visibility;

	}
}
