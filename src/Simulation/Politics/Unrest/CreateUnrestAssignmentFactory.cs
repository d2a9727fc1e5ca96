/*
 * Offers the create-unrest assignment, a Diplomacy-role task that raises unrest on one star
 * system, to AI houses, to the player and to assignee-driven actions. Every offer path builds a
 * CreateUnrestAssignment through CreateUnrestAssignment.Get from this factory, a house and a
 * target system. The paths differ only in which systems qualify. AI houses get systems drawn from
 * their own domain and their neighbours. The player gets populated systems that the VisibilityDom,
 * cached at construction, reports as visible.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    class CreateUnrestAssignmentFactory : AssignmentOnSystemFactory
    {
        private VisibilityDom VisibilityDom;

        public CreateUnrestAssignmentFactory(Game game)
            : base(game, "Unrest.CreateUnrestAssignmentFactory", HouseRole.Diplomacy, typeof(CreateUnrestAssignment), "Unrest.CreateUnrestAssignment.Title.StarSystem")
        {
            this.IsLocationSensitive = true;
            this.IsOngoing = false;
            this.IsOpposedByTargetLocationSecurity = true;
            this.AdditionalStartCost = Cost.Money_Medium;
            this.Duration = 100.0f;
            this.IconID = "assignment_createunrest";
            this.UpdateImageKey = "shadymeeting";
            this.TutorialLock = RevisedTutorial.TutorialLock.UnrestAssignments;
            // Cached once here because both player offer paths query visibility on every call.
            this.VisibilityDom = this.Game.Domains.Get<VisibilityDom>();
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.Append("Increase in Unrest (Rebellion Risk) on a chosen system. ");
            // The difficulty label comes from SecurityDom.SecretMediumName rather than a literal,
            // so the text follows that shared name.
            text.Append((object) "Our involvement will become a secret of (", (object) Engine.SecuritySys.SecurityDom.SecretMediumName, (object) ") difficulty.", (object) null, (object) null, (object) null, (object) null, (object) null, (object) null);
            text.Append(Environment.NewLine);
            text.Append(Environment.NewLine + "There is a chance that our agent will be caught in the attempt.");
        }

        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
            // Candidates start from the systems that CoreDom.Traversal.GetSystems returns for the
            // house's domain, and the using block disposes the pooled list even if an Add throws.
            Entity entity = house.GetDomain();
            using (PooledList<StarSystem> candidateSystemList = CoreDom.Traversal.GetSystems(entity))
            {
                // The home system is dropped so the AI isn't offered its own seat as a target.
                candidateSystemList.Remove(house.HomeSystem);
                IProximityChecker proximityChecker = entity.Get<IProximityChecker>();
                for (int index = 0; index < proximityChecker.NearbySystemList.Count; ++index)
                {
                    if (proximityChecker.NearbySystemList[index].IsPopulated())
                        candidateSystemList.Add(proximityChecker.NearbySystemList[index]);
                }
                // Capitals of nearby factions, and in the next loop the capital of each nearby
                // league's master faction, are added only when non-null and not already listed, so
                // a capital is not offered twice.
                for (int index = 0; index < proximityChecker.NearbyFactionList.Count; ++index)
                {
                    StarSystem starSystem = proximityChecker.NearbyFactionList[index].CapitalSystem;
                    if (starSystem != null && !candidateSystemList.Contains(starSystem))
                        candidateSystemList.Add(starSystem);
                }
                for (int index = 0; index < proximityChecker.NearbyLeagueList.Count; ++index)
                {
                    StarSystem starSystem = proximityChecker.NearbyLeagueList[index].MasterFaction.CapitalSystem;
                    if (starSystem != null && !candidateSystemList.Contains(starSystem))
                        candidateSystemList.Add(starSystem);
                }
                // Builds one assignment per remaining candidate. For example, two domain systems,
                // one of them home, plus one populated neighbour and one new capital give three
                // offers.
                for (int index = 0; index < candidateSystemList.Count; ++index)
                    list.Add(CreateUnrestAssignment.Get(this.Game, this, house, candidateSystemList[index]));
            }
        }

        public override void AppendUnassignedValidPlayer(IList<Assignment> list)
        {
            using (PooledList<StarSystem> visibleSystems = PooledList<StarSystem>.Get(MapDom.NumSystems))
            {
                // GetVisibleSystems fills the pooled list, and only populated entries become
                // offers, all for the player house.
                this.VisibilityDom.GetVisibleSystems(visibleSystems);
                for (int index = 0; index < visibleSystems.Count; ++index)
                {
                    if (visibleSystems[index].IsPopulated())
                        list.Add(CreateUnrestAssignment.Get(this.Game, this, this.Game.PlayerHouse, visibleSystems[index]));
                }
            }
        }

        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
        {
            StarSystem starSystem = target as StarSystem;
            // Adds nothing when the target isn't a StarSystem (as yields null), is unpopulated or
            // isn't visible, so acting on any other entity offers no assignment.
            if (starSystem == null || !starSystem.IsPopulated() || !this.VisibilityDom.IsVisible(starSystem))
                return;
            list.Add(CreateUnrestAssignment.Get(this.Game, this, this.Game.PlayerHouse, starSystem));
        }

        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return (ICharacterAction) new CreateUnrestAssignmentFactory.CreateUnrestAssigneeAction(this.Game, this, assignee);
        }

        /// <summary>
        /// Player-driven flow where a character is picked first, and GetAssignment builds the
        /// assignment for the chosen system on behalf of the player house.
        /// </summary>
        private class CreateUnrestAssigneeAction : AssignmentOnSystemFactory.AssigneePlayerActionOnSystem<CreateUnrestAssignmentFactory>
        {
            public CreateUnrestAssigneeAction(Game game, CreateUnrestAssignmentFactory factory, Character assignee)
                : base(game, factory, assignee)
            {
            }

            protected override AssignmentOnSystem GetAssignment(StarSystem targetSystem)
            {
                return CreateUnrestAssignment.Get(this.Game, this.Factory, this.Game.PlayerHouse, targetSystem);
            }
        }
    }
}
