/*
 * Component on the player character that, at each pre-turn event, asks the tutorial domain to show
 * the next tutorial not yet done, together with its dependencies.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial.Components
{
	class TutorialStartTurnTrigger : CharacterComponent, IPreTurnEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled
	{
		private TutorialDom TutorialDom;

		public override void OnAttach()
		{
			this.TutorialDom = this.Game.Domains.Get<TutorialDom>();
		}

		#region IPreTurnEventHandler Members
		public void PreTurnEvent()
		{
			this.TutorialDom.ShowNext();
		}
		#endregion
	}
}
