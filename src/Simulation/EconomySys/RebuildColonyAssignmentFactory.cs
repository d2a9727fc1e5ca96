/*
 * Offers the rebuild assignment for systems that are colonized but no longer populated. The
 * constructor sets a fixed duration and an extra start cost, and turns off location sensitivity.
 * AI houses draw candidates from the systems near their faction, or near the whole league when the
 * faction is a master faction. The player path accepts any such system that is selected and relies
 * on RebuildColonyAssignment.IsValid for the proximity rule. The assignee-driven action creates
 * the same assignment for a system chosen later.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    [UsedImplicitly]
    internal class RebuildColonyAssignmentFactory : AssignmentOnSystemFactory
    {
        public RebuildColonyAssignmentFactory(Game game)
            : base(game, "Economy.RebuildColonyAssignmentFactory", HouseRole.Administration, typeof(RebuildColonyAssignment), "Economy.RebuildColonyAssignmentFactory.AssigneeAction.Title")
        {
            IsLocationSensitive = false;
            IsOngoing = false;
            Duration = 100f;
            AdditionalStartCost = new Cost(6, 240f);
            IconID = "assignment_rebuildcolony";
            UpdateImageKey = "repairsexternal";
            TutorialLock = TutorialLock.RebuildColonyAssignment;
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.Append("The chosen abandoned colony will be rebuilt and repopulated as part of ", Game.PlayerCharacter.GetFaction(), ". You will appoint a new ruler.");
        }

        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
            var faction = house.GetFaction();
            IList<StarSystem> systemList;
            if (faction.IsMasterFaction())
            {
                // A master faction takes its candidates from its league's nearby list; other
                // factions use their own nearby list.
                systemList = faction.League.Get<Simulation.ProximitySys.Components.LeagueProximity>().NearbySystemList;
            }
            else
            {
                systemList = faction.Get<FactionProximity>().NearbySystemList;
            }
            for (int i = 0; i < systemList.Count; i++)
            {
                // A system that is colonized but unpopulated is a colony to rebuild; all other
                // systems are skipped.
                if (systemList[i].IsColonized && !systemList[i].IsPopulated())
                {
                    list.Add(RebuildColonyAssignment.Get(Game, this, house, systemList[i]));
                }
            }
        }

        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
        {
            var targetSystem = target as StarSystem;
            if (targetSystem != null && targetSystem.IsColonized && !targetSystem.IsPopulated())
            {
                list.Add(RebuildColonyAssignment.Get(Game, this, Game.PlayerHouse, targetSystem));
            }
        }

        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return new RebuildColonyAssigneeAction(Game, this, assignee);
        }

        private class RebuildColonyAssigneeAction : AssigneePlayerActionOnSystem<RebuildColonyAssignmentFactory>
        {
            public RebuildColonyAssigneeAction(Game game, RebuildColonyAssignmentFactory factory, Character assignee) : base(game, factory, assignee)
            {
            }

            protected override AssignmentOnSystem GetAssignment(StarSystem targetSystem)
            {
                return RebuildColonyAssignment.Get(Game, Factory, Game.PlayerHouse, targetSystem);
            }
        }
    }
}
