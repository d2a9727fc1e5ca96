/*
 * Offers HostGatheringAction to the player character, either for each known character or for one
 * given character. Only targets for which CanDo returns InvalidHide are skipped. Targets that
 * return InvalidShow still get an action, so the player sees them with their reason. The
 * GatheringsDom lookup is done once in the constructor.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;


namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings
{
	internal class HostGatheringPlayerActionFactory : PlayerActionFactory
	{
		private Gatherings.GatheringsDom GatheringsDom;

		public HostGatheringPlayerActionFactory(Game game)
			: base(game)
		{
			GatheringsDom = Game.Domains.Get<Gatherings.GatheringsDom>();
		}

		public override IEnumerable<ICharacterAction> GetActions()
		{
			// The iterator is lazy, so the known list is read by index only as the caller
			// enumerates.
			for (int i = 0; i < Game.PlayerCharacter.KnownCharacterList.Count; i++)
			{
				var c = Game.PlayerCharacter.KnownCharacterList[i];
				if (GatheringsDom.CanDo(Game.PlayerCharacter, c) == VisibleValidity.InvalidHide)
				{
					continue;
				}

				yield return new HostGatheringAction(Game, Game.PlayerCharacter, c);
			}
		}

		public override IEnumerable<ICharacterAction> GetActions(Character character)
		{
			if (GatheringsDom.CanDo(Game.PlayerCharacter, character) != VisibleValidity.InvalidHide)
				yield return new HostGatheringAction(Game, Game.PlayerCharacter, character);
		}
	}
}
