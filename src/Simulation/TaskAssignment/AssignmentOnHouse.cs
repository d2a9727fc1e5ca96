/*
 * Binds an assignment to a target house and adds a vassal rule to the base assignment checks when
 * the factory's CanOnlyTargetVassalHouses flag is set. InitializeAssignmentOnHouse runs the base
 * initialisation before it stores the target, and OnRelease clears the target again. Validation
 * and the integrity check both test that the assignment's house is master of the target. While the
 * flag is set, the instance also subscribes to its house's subject-change event, so the assignment
 * stops when the target is no longer a subject. Comparison, text population and the target entity
 * and location all come from TargetHouse.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    internal abstract class AssignmentOnHouse : Assignment, IEntityEventSubscriber<HouseSubjectChangedEventArgs>
    {
        [PersistableProperty]
        public House TargetHouse { get; private set; }

        protected AssignmentOnHouseFactory OnHouseFactory
        {
            // Yields null if the factory is of another type, so the validity, integrity and
            // subscription code here requires an AssignmentOnHouseFactory.
            get { return Factory as AssignmentOnHouseFactory; }
        }

        protected AssignmentOnHouse()
        {
        }

        protected void InitializeAssignmentOnHouse(Game game, string name, AssignmentOnHouseFactory factory, House house,
            House targetHouse)
        {
            // Base initialisation comes first, then the target is stored.
            InitializeAssignment(game, name, factory, house);

            TargetHouse = targetHouse;
        }

        protected override void OnRelease()
        {
            base.OnRelease();

            TargetHouse = null;
        }

        public override VisibleValidity IsValid(LazyText invalidReason)
        {
            VisibleValidity validBase = base.IsValid(invalidReason);

            if (validBase != VisibleValidity.Valid)
            {
                return validBase;
            }

            // Base failures are returned first, so this vassal rule only runs once the base says
            // Valid; a break is reported as InvalidShow, with the reason appended only when a
            // buffer was passed.
            if (OnHouseFactory.CanOnlyTargetVassalHouses && !CoreDom.Traversal.IsMaster(House, TargetHouse))
            {
                if (invalidReason != null)
                {
                    invalidReason.Append(TargetHouse, " is not a direct vassal of ", House);
                }

                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }

        public override void IntegrityCheck(IntegrityReport report)
        {
            base.IntegrityCheck(report);

            // Applies the same rule as IsValid, but records a broken rule as an integrity failure
            // instead of returning it.
            if (OnHouseFactory.CanOnlyTargetVassalHouses && !CoreDom.Traversal.IsMaster(House, TargetHouse))
            {
                report.AddFailure("Assignment (" + this + ") is tagged as CanOnlyTargetVassalHouses but the target (" + TargetHouse + ") is not a vassal of the house (" + House + ")");
            }
        }

        public override bool IsSameAssignment(Assignment other)
        {
            // Two assignments match only if the base comparison passes and both aim at the same
            // house instance.
            return base.IsSameAssignment(other) && (other as AssignmentOnHouse).TargetHouse == TargetHouse;
        }

        public override void Populate(Dictionary<string, object> textDictionary)
        {
            base.Populate(textDictionary);

            textDictionary["TargetHouse"] = TargetHouse;
        }

        public override Entity GetTargetEntity()
        {
            return TargetHouse;
        }

        public override StarSystem GetTargetLocation()
        {
            // The location is the target house's home system.
            return TargetHouse.HomeSystem;
        }

        protected override void StopSpecific()
        {
            base.StopSpecific();

            // Runs the Safe unsubscribe whether or not SubscribeToEvents subscribed, since that
            // depends on the factory flag.
            House.Get<HouseSubjectChangedEvent>().UnsubscribeSafe(this);
        }

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            if (OnHouseFactory.CanOnlyTargetVassalHouses)
            {
                // Only vassal-only assignments depend on the subject relation, so only they listen
                // for subject changes.
                House.Get<HouseSubjectChangedEvent>().SubscribeSafe(this);
            }
        }

        void IEntityEventSubscriber<HouseSubjectChangedEventArgs>.HandleEvent(Entity entity,
            HouseSubjectChangedEventArgs eventArgs)
        {
            // Other subject changes of the house are ignored; only the target becoming no longer a
            // subject ends the assignment.
            if (eventArgs.Change == HouseSubjectChangedEventArgs.ChangeType.NoLongerSubject
                && eventArgs.SubjectHouse == TargetHouse)
            {
                Stop(false);
            }
        }
    }
}
