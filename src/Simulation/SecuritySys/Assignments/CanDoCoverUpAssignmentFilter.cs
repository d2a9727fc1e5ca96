/*
 * Gates which houses can be handed a cover-up assignment for one particular secret. The secret is
 * read from a fixed child link, and the security domain is looked up again whenever references are
 * refreshed. GetValidAssignment builds a pooled CoverUpAssignment unless the secret is missing or
 * the cover-up check rates it InvalidHide, so secrets that are visible but invalid still pass.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments
{
	internal class CanDoCoverUpAssignmentFilter : CanDoAssignmentFilter<CoverUpAssignmentFactory>
	{
		private readonly Link<Secret> SecretLink;
		private SecurityDom SecurityDom;

		public CanDoCoverUpAssignmentFilter()
		{
			AddFixedChild(SecretLink = new Link<Secret>());
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			// Stays null while no Game is attached, so GetValidAssignment must not run before a
			// refresh with a Game has set it.
			SecurityDom = Game == null ? null : Game.Domains.Get<SecurityDom>();
		}

		protected override Assignment GetValidAssignment(House house)
		{
			Secret secret = SecretLink.Get();
			// Only InvalidHide rejects here; any other validity, including visible invalid states,
			// still yields an assignment.
			if (secret != null && SecurityDom.CoverUp.CanBeCoveredUp(secret, null) != VisibleValidity.InvalidHide)
				return CoverUpAssignment.Get(Game, Factory, house, secret);
			return null;
		}

		public override string GetDescriptionScript()
		{
			return "assignable to: Cover Up a particular secret";
		}
	}
}
