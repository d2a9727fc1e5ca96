/*
 * Gates the roles and council feature behind an advisor tutorial. Initialization queues two
 * advisor updates under the Administration role. Enabling attaches a ManageHouseRolesRevised node
 * to the ruler and leader build trees and a FireCouncilMembers node to their aggression trees. It
 * also registers two council player-action factories with RolesDom and adds RolesDom as a
 * suggestion source. Disabling removes each of these by type, so the two methods must stay in
 * step. The attribute orders this tutorial after MarriageTutorial.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Roles.Actions;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Marriage;
using Telmetra.StarDynasties.Engine.Simulation.Roles.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Suggestions;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
    [After(typeof(MarriageTutorial))]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class RolesTutorial : Tutorial
    {
        protected override void InitializeExt()
        {
            AddUpdate("Roles.RolesTutorialUpdate", AdvisorType.Standard, HouseRole.Administration);
            AddUpdate("Roles.CouncilTutorialUpdate", AdvisorType.Standard, HouseRole.Administration);
        }

        protected override void EnableFeatures()
        {
            // The ruler and leader trees each get their own node instance rather than sharing one.
            Game.AI.RulerAI.Get<RulerBuild>().AddChildNode(new ManageHouseRolesRevised(Game));
            Game.AI.LeaderAI.Get<LeaderBuild>().AddChildNode(new ManageHouseRolesRevised(Game));

            RolesDom.AddPlayerActionFactory(new RemoveFromCouncilPlayerActionFactory(Game));
            RolesDom.AddPlayerActionFactory(new ChangeOrAppointCouncilMemberPlayerActionFactory(Game));

            Game.AI.RulerAI.Get<RulerAggression>().AddChildNode(new FireCouncilMembers(Game));
            Game.AI.LeaderAI.Get<LeaderAggression>().AddChildNode(new FireCouncilMembers(Game));

            Game.Domains.Get<SuggestionGenerator>().Add(RolesDom);
        }

        protected override void DisableFeatures()
        {
            // Nodes and factories are removed by type, so every type added in EnableFeatures needs
            // a matching removal here or it stays active after the feature is disabled.
            Game.AI.RulerAI.Get<RulerBuild>().Remove<ManageHouseRolesRevised>();
            Game.AI.LeaderAI.Get<LeaderBuild>().Remove<ManageHouseRolesRevised>();

            RolesDom.RemovePlayerActionFactory<RemoveFromCouncilPlayerActionFactory>();
            RolesDom.RemovePlayerActionFactory<ChangeOrAppointCouncilMemberPlayerActionFactory>();

            Game.AI.RulerAI.Get<RulerAggression>().Remove<FireCouncilMembers>();
            Game.AI.LeaderAI.Get<LeaderAggression>().Remove<FireCouncilMembers>();

            Game.Domains.Get<SuggestionGenerator>().Remove(RolesDom);
        }
    }
}
