/*
 * Caches the roles domain whenever the game reference changes and leaves the whole eligibility
 * decision to its CanBeInARole check, so PassesFilter needs refs updated with a game attached
 * first.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator
{
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

	// Accepts a character who can be assigned to a role within their house
	internal class CanBeAssignedToRoleFilter : Filter<Character> 
	{
		private RolesDom RolesDom;

		public CanBeAssignedToRoleFilter()
		: base (null, "Can this character be assigned to a role within the house?")
		{
		}

		protected override void OnRefsUpdated()
		{
			if (this.Game == null)
			{
				// Cleared when detached from a game so no domain from an earlier game is kept.
				this.RolesDom = null;
				return;
			}
			this.RolesDom = this.Game.Domains.Get<RolesDom>();
		}

		public override bool PassesFilter(Character character)
		{
			return this.RolesDom.CanBeInARole(character);
		}

		public override string GetDescriptionScript()
		{
			return "assignable to a role";
		}
	}
}
