/*
 * Base for story filters that ask whether a character could take on a particular kind of
 * assignment right now. PassesFilter runs the same sequence as DoAssignmentEffect: house and head,
 * lazy factory lookup, subclass-built assignment, assignee eligibility, travel ability and
 * validity. It returns false at the first failure instead of executing anything. The
 * two-type-parameter variant adds a target link and forwards to a two-argument GetValidAssignment.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
    /// <summary>
    /// This filter determines whether the specified character is currently able to do a certain assignment.
    /// </summary>
    internal abstract class CanDoAssignmentFilter<TAssignmentFactory> : ComplexFilter<Character>
        where TAssignmentFactory : AssignmentFactory
    {
        private AssignmentDom AssignmentDom;

        /// <summary>
        /// Cached on the first PassesFilter call that finds it. It stays null, and the lookup is
        /// retried, while the lookup fails.
        /// </summary>
        protected TAssignmentFactory Factory
        {
            get;
            private set;
        }

        /// <summary>
        /// Nullable, so a designer can leave travel unspecified. Only an explicit Moving triggers
        /// the CanMove check.
        /// </summary>
        protected StoryNullableEnumSelectionNode<DoAssignmentSetTravelPolicyEffect.TravelPolicy> TravelPolicy
        {
            get;
            private set;
        }

        public CanDoAssignmentFilter():base(null,null)
        {
            this.HelpInfo = "This has a high performance cost, use sparingly";
            AddFixedChild(TravelPolicy = new StoryNullableEnumSelectionNode<DoAssignmentSetTravelPolicyEffect.TravelPolicy>("Travel Policy",null));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            this.AssignmentDom = this.Game == null ? null : this.Game.Domains.Get<AssignmentDom>();
        }

        public override bool PassesFilter(Character character)
        {
            // Checked before the factory lookup, so a character without a headed house fails
            // without touching AssignmentDom.
            if (character.House == null || character.House.GetCurrentHead() == null)
            {
                return false;
            }

            if (this.Factory == null)
            {
                // Requires AssignmentDom, which OnRefsUpdated sets when the node has a game.
                this.Factory = AssignmentDom.GetFactory<TAssignmentFactory>();
                if (this.Factory == null)
                {
                    return false;
                }
            }

            var assignment = GetValidAssignment(character.House);

            if (assignment == null)
            {
                return false;
            }

            if (!assignment.CanBeAssignee(character))
            {
                return false;
            }

            if (assignment.IsLocationSensitive)
            {
                if (assignment.GetTargetLocation() != character.House.HomeSystem || assignment.IsVariableLocation)
                {
                    // NotMoving or no selection passes here even for a character who cannot move.
                    // This matches the effect, which then forces NotMoving.
                    if (TravelPolicy.GetSelectedItem() == DoAssignmentSetTravelPolicyEffect.TravelPolicy.Moving)
                    {
                        if (!assignment.CanMove(character))
                        {
                            return false;
                        }
                    }
                }
            }

            // Validity is checked on the assignment as GetValidAssignment built it; the character
            // is not set as its assignee in this filter.
            if (assignment.IsValid(null) != VisibleValidity.Valid)
            {
                return false;
            }

            return true;
        }

        protected abstract Assignment GetValidAssignment(House house);
    }

    /// <summary>
    /// This filter determines whether the specified character is currently able to do a certain assignment.
    /// </summary>
    internal abstract class CanDoAssignmentFilter<TAssignmentFactory, TTarget> : CanDoAssignmentFilter<TAssignmentFactory>
        where TAssignmentFactory : AssignmentFactory
        where TTarget : Entity
    {
        protected Link<TTarget> TargetLink
        {
            get;
            private set;
        }

        public CanDoAssignmentFilter()
            : base()
        {
            // The label comes from the target type's name; for example, StarSystem gives 'Target
            // StarSystem'.
            AddFixedChild(TargetLink = new Link<TTarget>("Target " + typeof(TTarget).Name));
        }

        protected override Assignment GetValidAssignment(House house)
        {
            // No target means no assignment, so the filter fails.
            var target = TargetLink.Get();
            if (target == null)
            {
                return null;
            }
            return GetValidAssignment(house, target);
        }

        protected abstract Assignment GetValidAssignment(House house, TTarget target);
    }
}
