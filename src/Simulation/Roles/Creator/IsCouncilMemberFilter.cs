/*
 * Passes characters the roles domain reports as council members. The domain is fetched when the
 * game reference changes and set to null without a game, so filtering needs a game attached.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
	using Telmetra.StarDynasties.Engine.Utility;

	// Accepts a character who is a council member
	internal class IsCouncilMemberFilter : Filter<Character> 
	{
		private RolesDom RolesDom;

		protected override void OnRefsUpdated()
		{
			if (this.Game == null)
			{
				this.RolesDom = null;
				return;
			}
			this.RolesDom = this.Game.Domains.Get<RolesDom>();
		}

		public override bool PassesFilter(Character character)
		{
			return this.RolesDom.IsCouncilMember(character);
		}

		public override string GetDescriptionScript()
		{
			return "a council member";
		}
	}
}
