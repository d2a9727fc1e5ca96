/*
 * An immutable payload for one character's role change, naming the character held responsible;
 * both roles are nullable, so the old or the new role can be absent.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
	internal class CharacterRoleChangedEventArgs
	{
		public readonly Character Character;
		public readonly Character BlamedCharacter;
		public readonly HouseRole? OldRole;
		public readonly HouseRole? NewRole;

		public CharacterRoleChangedEventArgs(Character character, Character blamedCharacter, HouseRole? oldRole, HouseRole? newRole)
		{
			Character = character;
			BlamedCharacter = blamedCharacter;
			OldRole = oldRole;
			NewRole = newRole;
		}
	}
}
