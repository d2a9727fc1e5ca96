/*
 * Passes characters that the roles domain lets be removed from the council, with the domain cached
 * on refs update.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Filters
{
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
	using Telmetra.StarDynasties.Engine.Roles;

	// Accepts a character who can be removed from their council position
	internal class CanBeRemovedFromCouncilFilter : Filter<Character> 
	{
		private RolesDom RolesDom;

		protected override void OnRefsUpdated()
		{
			this.RolesDom = (this.Game == null) ? null : this.Game.Domains.Get<RolesDom>();
		}

		public override bool PassesFilter(Character character)
		{
			// The removal check is made against the character's current head, taken from the
			// character itself rather than from any filter setting.
			return this.RolesDom.CanRemoveFromCouncil(character.GetCurrentHead(), character);
		}

		public override string GetDescriptionScript()
		{
			return "removable from their council position";
		}
	}
}
