/*
 * Action in which a ruling, non-leader character raids a nearby populated star system, at medium
 * action-point cost and behind the war tutorial lock. Do hands the actor's house and the target
 * system to the politics domain's raid logic.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
	internal class RaidAction : CharacterActionOnTargetSystem
	{
		public RaidAction(Game game, Character actor, StarSystem targetSystem) : base(game, actor, targetSystem)
		{
			TutorialLock = TutorialLock.WarAndAttackSystem;
		}

		public override string Name
		{
			get
			{
				return "Politics.RaidAction";
			}
		}

		public override Cost Cost
		{
			get
			{
				return Cost.AP_Medium;
			}
		}

		protected override bool IsValidSimple()
		{
			// The checks short-circuit in order, so the null-actor test guards the later calls.
			// The target must be in the home system's nearby list, and the combat domain must be
			// able to assign some of the actor's house personnel to it.
			return
				Actor != null &&
				Actor.IsAlive() &&
				Actor.IsCurrent() &&
				Actor.IsRuler() &&
				!Actor.IsLeader() &&
				Actor.GetHomeSystem().Get<Engine.ProximitySys.StarProximity>().NearbySystemList.Contains(TargetSystem) &&
				TargetSystem.IsPopulated() &&
				Game.Domains.Get<CombatDom>().AssignPersonnel.CanAssignAnyPersonnel(TargetSystem, Actor.House);
		}

		public override void Do()
		{
			Game.Domains.Get<PoliticsDom>().RaidSystem.Do(Actor.House, TargetSystem);
		}
	}
}
