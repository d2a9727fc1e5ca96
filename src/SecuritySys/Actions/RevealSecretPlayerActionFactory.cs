/*
 * Yields one reveal action for each secret the player character knows, either for every known
 * secret or only for those in which a given character is a perpetrator. The actions are created
 * lazily, one per step of enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.SecuritySys.Actions;

internal class RevealSecretPlayerActionFactory : PlayerActionFactory
{
	private SecurityDom Security;

	public override IEnumerable<ICharacterAction> GetActions()
	{
		foreach (Secret knownSecret in Game.PlayerCharacter.Get<CharacterSecrets>().KnownSecretList)
		{
			yield return new RevealSecretAction(Game, Game.PlayerCharacter, knownSecret);
		}
	}

	public override IEnumerable<ICharacterAction> GetActions(Character character)
	{
		// The filter keeps only secrets whose perpetrator list contains the character, so an
		// unrelated character yields an empty sequence.
		foreach (Secret knownSecret in Game.PlayerCharacter.Get<CharacterSecrets>().KnownSecretList.Where((Secret s) => s.PerpetratorList.Contains(character)))
		{
			yield return new RevealSecretAction(Game, Game.PlayerCharacter, knownSecret);
		}
	}

	public RevealSecretPlayerActionFactory(Game game)
		: base(game)
	{
		Security = Game.Domains.Get<SecurityDom>();
	}
}
