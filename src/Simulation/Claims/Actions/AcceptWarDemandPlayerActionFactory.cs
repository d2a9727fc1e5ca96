/*
 * Offers the player an action to accept the demand behind wars in which a claim is championed. It
 * draws on the player's faction's explicit wars, and each overload yields an AcceptWarDemandAction
 * with the player character as actor and the opposing faction as target.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Actions
{
	class AcceptWarDemandPlayerActionFactory : PlayerActionFactory
	{
		public AcceptWarDemandPlayerActionFactory(Game game) : base(game)
		{
		}

		public override IEnumerable<ICharacterAction> GetActions()
		{
			// Yields one action per war in which the player's faction defends and a claim is
			// championed, targeting the faction on the other side.
			foreach (War w in Game.PlayerCharacter.GetFaction().Get<FactionWars>().ExplicitWars.Where(w => w.DefendingFaction.IsPlayerFaction() && w.ChampionedClaim != null))
			{
				yield return new AcceptWarDemandAction(Game, Game.PlayerCharacter, w.GetOpposingFaction(Game.PlayerCharacter.GetFaction()));
			}
		}

		public override IEnumerable<ICharacterAction> GetActions(Character character) {
			if (character.IsLeader()) {
				Faction f = character.GetFaction();
				// At most one action is yielded however many wars match, since FirstOrDefault only
				// tests whether such a war exists.
				if (Game.PlayerCharacter.GetFaction().Get<FactionWars>().ExplicitWars.FirstOrDefault(w => w.AttackingFaction == f && w.ChampionedClaim != null) != null)
					yield return new AcceptWarDemandAction(Game, Game.PlayerCharacter, f);
			}
		}

		public override IEnumerable<ICharacterAction> GetActions(House house) {
            // The player's own house is excluded, so this view never offers a demand from the
            // player's own faction.
            if (house.IsLeading() && !house.IsPlayerHouse() && Game.PlayerCharacter.GetFaction().Get<FactionWars>().ExplicitWars.FirstOrDefault(w => w.AttackingFaction == house.GetFaction() && w.ChampionedClaim != null) != null)
					yield return new AcceptWarDemandAction(Game, Game.PlayerCharacter, house.GetFaction());
		}
	}
}
