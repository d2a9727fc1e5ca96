/*
 * Ties the gathering feature to tutorial progress; the class is declared After the murder
 * tutorial. On initialization it adds an administration advisor update. Enabling features
 * registers the player factory for hosting actions and adds an AI node that considers hosting
 * under the leader's build node. Disabling removes both again by type.
 */
using System.Collections.Generic;
using System.Reflection;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings.AI;



namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings
{
	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	[After(typeof(Engine.Simulation.MurderSys.MurderTutorial))]
	internal class GatheringsTutorial : Tutorial
	{
		protected override void InitializeExt()
		{
			base.InitializeExt();

			// Tutorial Updates
			AddUpdate("Gatherings.TutorialUpdate1", AdvisorType.Standard, HouseRole.Administration);
		}
	
		protected override void EnableFeatures()
		{
			base.EnableFeatures();

			// Actions
			Game.Domains.Get<GatheringsDom>().AddPlayerActionFactory(new HostGatheringPlayerActionFactory(Game));

			// AI Goals
			Game.AI.LeaderAI.Get<LeaderBuild>().AddChildNode(new ConsiderHostingGathering(Game));
		}

		/// <summary>
		/// Removal is by type, mirroring EnableFeatures, so each object added there has a matching
		/// removal.
		/// </summary>
		protected override void DisableFeatures()
		{
			base.DisableFeatures();

			// Actions
			Game.Domains.Get<GatheringsDom>().RemovePlayerActionFactory<HostGatheringPlayerActionFactory>();

			// AI Goals
			Game.AI.LeaderAI.Get<LeaderBuild>().Remove<ConsiderHostingGathering>();
		}
	}
}
