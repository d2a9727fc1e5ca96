/*
 * Offers the player character a leader-rebellion action, yielding at most one action and only
 * while the player's faction is a vassal faction. The overloads differ only in the view they
 * serve: the general list, a character view that shows it only for the player's own character, and
 * a house view.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
	internal class LeaderRebellionPlayerActionFactory : PlayerActionFactory
	{
		private CoreDom CoreDom;

		public LeaderRebellionPlayerActionFactory(Game game) : base(game)
		{
			CoreDom = Game.Domains.Get<CoreDom>();
		}

		public override IEnumerable<ICharacterAction> GetActions()
		{
			if (Game.PlayerCharacter.GetFaction().IsVassalFaction())
			{
				yield return new LeaderRebellionAction(Game, Game.PlayerCharacter);
			}
		}

		public override IEnumerable<ICharacterAction> GetActions(Character character)
		{
			if (character == Game.PlayerCharacter && Game.PlayerCharacter.GetFaction().IsVassalFaction())
			{
				yield return new LeaderRebellionAction(Game, Game.PlayerCharacter);
			}
		}

		public override IEnumerable<ICharacterAction> GetActions(House house)
		{
			// The house view matches the player's own house, and also the master house that
			// CoreDom's traversal finds for the player house.
			if ((Game.PlayerCharacter.House == house || CoreDom.Traversal.GetMaster(Game.PlayerHouse) == house) && Game.PlayerCharacter.GetFaction().IsVassalFaction())
			{
				yield return new LeaderRebellionAction(Game, Game.PlayerCharacter);
			}
		}
	}
}
