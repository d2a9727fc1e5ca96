/*
 * Effect counterpart of the cover-up filter. It reads a secret from its fixed child link and,
 * given a house, produces the CoverUpAssignment for the base DoAssignmentEffect to use. It rejects
 * with the same InvalidHide-only rule as the filter.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments
{
	internal class DoCoverUpAssignmentEffect : DoAssignmentEffect<CoverUpAssignmentFactory>
	{
		private readonly Link<Secret> SecretLink;
		private SecurityDom SecurityDom;

		public DoCoverUpAssignmentEffect()
		{
			AddFixedChild(SecretLink = new Link<Secret>());
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			// Recomputed on every reference update; stays null while no Game is attached, so
			// GetValidAssignment must not run before then.
			SecurityDom = Game == null ? null : Game.Domains.Get<SecurityDom>();
		}

		protected override Assignment GetValidAssignment(House house)
		{
			Secret secret = SecretLink.Get();
			// Uses the same checks as CanDoCoverUpAssignmentFilter, so this effect accepts exactly
			// the secrets that filter accepts.
			if (secret != null && SecurityDom.CoverUp.CanBeCoveredUp(secret, null) != VisibleValidity.InvalidHide)
				return CoverUpAssignment.Get(Game, Factory, house, secret);
			return null;
		}

		protected override string GetDescriptionScriptValidated()
		{
			// The assignee link's description leads, followed by a fixed phrase that names no
			// secret.
			return AssigneeLink.GetDescriptionScript() + " is assigned to: Cover Up a particular secret";
		}
	}
}
