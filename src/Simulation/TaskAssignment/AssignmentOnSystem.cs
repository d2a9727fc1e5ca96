/*
 * Binds an assignment to a target star system and applies two optional placement rules taken from
 * the factory. CanOnlyTargetDomainSystems keeps the target inside the house's domain, and
 * CanOnlyTargetDomainNearbySystems keeps it outside the domain but nearby to it. IsValid and
 * IntegrityCheck evaluate the same rules: one returns a validity and the other logs failures.
 * SubscribeToEvents hooks the target's depopulation event and, depending on the flags, the house's
 * territory changes and the target's nearby-system changes. The handlers recheck the rules against
 * the new data and call Stop(false) when the target no longer qualifies, and StopSpecific removes
 * the flag-dependent subscriptions.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Map;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    internal abstract class AssignmentOnSystem : Assignment, IEntityEventSubscriber<SubjectTerritoryChangedEventArgs>,
        IEntityEventSubscriber<NearbySystemsOfSystemChangedEventArgs>
    {
        [PersistableProperty]
        public StarSystem TargetSystem { get; private set; }

        protected AssignmentOnSystemFactory OnSystemFactory
        {
            // Null for any other factory type, so the rule checks below need an
            // AssignmentOnSystemFactory.
            get { return Factory as AssignmentOnSystemFactory; }
        }

        protected AssignmentOnSystem()
        {
        }

        protected void InitializeAssignmentOnSystem(Game game, string name, AssignmentOnSystemFactory factory, House house,
            StarSystem targetSystem)
        {
            // Base initialisation comes first, then the target is stored.
            InitializeAssignment(game, name, factory, house);

            TargetSystem = targetSystem;
        }

        protected override void OnRelease()
        {
            base.OnRelease();

            TargetSystem = null;
        }

        public override VisibleValidity IsValid(LazyText invalidReason)
        {
            VisibleValidity validBase = base.IsValid(invalidReason);

            if (validBase != VisibleValidity.Valid)
            {
                return validBase;
            }

            // Runs only after the base check has passed; a target outside the house's domain fails
            // as InvalidShow.
            if (OnSystemFactory.CanOnlyTargetDomainSystems && !CoreDom.Traversal.IsMemberOfDomainOf(House, TargetSystem))
            {
                if (invalidReason != null)
                {
                    invalidReason.Append(TargetSystem, " is not part of the territory ruled by ", House);
                }

                return VisibleValidity.InvalidShow;
            }

            if (OnSystemFactory.CanOnlyTargetDomainNearbySystems)
            {
                // Fails if the target is inside the domain, or if the domain's proximity checker
                // does not count it as nearby. So a foreign system next to the domain passes,
                // while a domain system or a distant foreign system fails.
                if (CoreDom.Traversal.IsMemberOfDomainOf(House, TargetSystem) || !House.GetDomain().Get<IProximityChecker>().IsNearbyTo(TargetSystem))
                {
                    if (invalidReason != null)
                    {
                        invalidReason.Append(TargetSystem, " does not border the territory ruled by ", House);
                    }

                    return VisibleValidity.InvalidShow;
                }
            }

            return VisibleValidity.Valid;
        }

        public override void IntegrityCheck(IntegrityReport report)
        {
            base.IntegrityCheck(report);

            // Mirrors the IsValid rules, recording each broken rule as an integrity failure rather
            // than returning a validity.
            if (OnSystemFactory.CanOnlyTargetDomainSystems && !CoreDom.Traversal.IsMemberOfDomainOf(House, TargetSystem))
            {
                report.AddFailure("Assignment (" + this + ") is tagged as CanOnlyTargetDomainSystems but the target (" + TargetSystem + ") is not a member of the domain (" + House.GetDomain() + ") of the house (" + House + ")");
            }

            if (OnSystemFactory.CanOnlyTargetDomainNearbySystems)
            {
                if (CoreDom.Traversal.IsMemberOfDomainOf(House, TargetSystem) || !House.GetDomain().Get<IProximityChecker>().IsNearbyTo(TargetSystem))
                {
                    report.AddFailure("Assignment (" + this + ") is tagged as CanOnlyTargetDomainNearbySystems but the target (" + TargetSystem + ") is not a foreign system that is nearby to the domain (" + House.GetDomain() + ") of the house (" + House + ")");
                }
            }
        }

        public override bool IsSameAssignment(Assignment other)
        {
            // Two assignments match only when the base comparison passes and both target the same
            // system.
            return base.IsSameAssignment(other) && (other as AssignmentOnSystem).TargetSystem == TargetSystem;
        }

        public override void Populate(Dictionary<string, object> textDictionary)
        {
            base.Populate(textDictionary);

            textDictionary["TargetSystem"] = TargetSystem;
        }

        public override Entity GetTargetEntity()
        {
            return TargetSystem;
        }

        public override StarSystem GetTargetLocation()
        {
            // The target system serves as both the target entity and the location.
            return TargetSystem;
        }

        protected override void StopSpecific()
        {
            base.StopSpecific();

            // Removes the two flag-dependent subscriptions through the Safe calls, whichever flags
            // caused them.
            House.Get<SubjectTerritoryChangedEvent>().UnsubscribeSafe(this);
            TargetSystem.Get<NearbySystemsOfSystemChangedEvent>().UnsubscribeSafe(this);
        }

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            // Every system assignment listens for depopulation of its target, whatever its flags.
            TargetSystem.Get<StarSystemDepopulatedEvent>().Subscribe(this);

            if (OnSystemFactory.CanOnlyTargetDomainSystems || OnSystemFactory.CanOnlyTargetDomainNearbySystems)
            {
                // Both rules depend on which systems the house's domain holds, so either flag
                // subscribes to territory changes.
                House.Get<SubjectTerritoryChangedEvent>().Subscribe(this);
            }

            if (OnSystemFactory.CanOnlyTargetDomainNearbySystems)
            {
                // Only the nearby rule depends on which systems neighbour the target.
                TargetSystem.Get<NearbySystemsOfSystemChangedEvent>().SubscribeSafe(this);
            }
        }

        public override void HandleEvent(Entity entity, StarSystemDepopulatedArgs eventArgs)
        {
            base.HandleEvent(entity, eventArgs);

            // The event may concern another system; only depopulation of the target stops the
            // assignment.
            if (eventArgs.StarSystem == TargetSystem)
            {
                Stop(false);
            }
        }

        void IEntityEventSubscriber<SubjectTerritoryChangedEventArgs>.HandleEvent(Entity entity,
            SubjectTerritoryChangedEventArgs eventArgs)
        {
            // The flags are tested as if / else if, so when both are set only the domain rule is
            // applied here.
            if (OnSystemFactory.CanOnlyTargetDomainSystems)
            {
                // Losing the target from the domain ends a domain-only assignment, while added
                // systems do not matter to it.
                if (eventArgs.RemovedSystemList.Contains(TargetSystem))
                {
                    Stop(false);
                }
            }
            else if (OnSystemFactory.CanOnlyTargetDomainNearbySystems)
            {
                // A target that joins the domain is no longer foreign, so the nearby rule fails at
                // once.
                if (eventArgs.AddedSystemList.Contains(TargetSystem))
                {
                    Stop(false);
                    return;
                }

                // Otherwise the target stays valid if any of its own nearby systems is in the
                // house's domain. For example, with neighbours A and B and only B in the domain,
                // the assignment keeps running; with neither in the domain, it stops.
                StarProximity targetSystemProximity = TargetSystem.Get<StarProximity>();

                for (int i = 0; i < targetSystemProximity.NearbySystemList.Count; i++)
                {
                    if (CoreDom.Traversal.IsMemberOfDomainOf(House, targetSystemProximity.NearbySystemList[i]))
                    {
                        // The system still borders one of the new domain systems
                        return;
                    }
                }

                Stop(false);
            }
        }

        void IEntityEventSubscriber<NearbySystemsOfSystemChangedEventArgs>.HandleEvent(Entity entity, NearbySystemsOfSystemChangedEventArgs eventArgs)
        {
            if (OnSystemFactory.CanOnlyTargetDomainNearbySystems)
            {
                // Checks the event's new neighbour list; if no neighbour belongs to the house's
                // domain, the target no longer borders it.
                for (int i = 0; i < eventArgs.NearbySystems.Count; i++)
                {
                    if (CoreDom.Traversal.IsMemberOfDomainOf(House, eventArgs.NearbySystems[i]))
                    {
                        // The system still borders one of the new nearby systems
                        return;
                    }
                }

                Stop(false);
            }
        }
    }
}
