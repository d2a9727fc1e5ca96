/*
 * An immutable payload naming the house, the council role, and the outgoing and incoming members;
 * here Role is not nullable, unlike the roles in CharacterRoleChangedEventArgs.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
	internal class CouncilMemberChangedEventArgs
	{
		public readonly House House;
		public readonly Character OldCouncilMember;
		public readonly Character NewCouncilMember;
		public readonly HouseRole Role;

		public CouncilMemberChangedEventArgs(House house, Character oldCouncilMember, Character newCouncilMember, HouseRole role)
		{
			House = house;
			OldCouncilMember = oldCouncilMember;
			NewCouncilMember = newCouncilMember;
			Role = role;
		}
	}
}
