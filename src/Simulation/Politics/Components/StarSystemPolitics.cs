/*
 * Created with every star system, this component holds the faction that contains the system, set
 * only through SetContainingFaction, and offers a debug action to resurrect a target faction from
 * this system.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Politics;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Components
{
	[AttachOnCreate(typeof(StarSystem), false)]
	class StarSystemPolitics : StarSystemComponent, IDebugActionWithTargetFactory
	{
		private PoliticsDom PoliticsDom;

		//---------------------------------------------------------------------

		public Faction ContainingFaction { get; private set; }

		//---------------------------------------------------------------------

		public override void OnAttach()
		{
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
		}

		public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity)
		{
			var targetFaction = targetEntity.GetFaction();
			// Both the system's own faction and the target's faction must exist before
			// resurrection is considered.
			if (StarSystem.Faction != null && targetFaction != null)
			{
				// The action is offered only if this check passes at enumeration time.
				if (PoliticsDom.ResurrectDeadFaction.CanResurrectDeadFaction(StarSystem.GetCurrentLeader(), StarSystem, targetFaction))
				{
					yield return new DebugAction("Politics: Resurrect " + targetFaction.GetName(true),
						DebugVisibility.Internal,
						() =>
					{
						// The current leader is looked up again here, when the action runs.
						PoliticsDom.ResurrectDeadFaction.ResurrectFaction(StarSystem.GetCurrentLeader(), StarSystem, targetFaction);
					});
				}
			}
		}

		public void SetContainingFaction(Faction faction)
		{
			// The value is stored as given, without any check.
			ContainingFaction = faction;
		}
	}
}
