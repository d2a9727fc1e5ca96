/*
 * Base for story effects that create an assignment of one factory's kind and immediately put a
 * chosen character on it. Do resolves the factory lazily from AssignmentDom and asks the subclass
 * for a fresh assignment for the assignee's house. It then sets the assignee and travel state,
 * runs the assignment if it is valid and disposes it otherwise. The two-type-parameter variant
 * adds a target link and turns the one-argument GetValidAssignment into a two-argument call.
 * OnRefsUpdated must have set AssignmentDom before the first Do.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using System;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects
{
    /// <summary>
    /// This effect allows a player to create and assign an assignment of the given type (regardless of whether
    /// or not the corresponding ForceAssignmentPrerequisite is already met, ensuring that the current character
    /// has an assignment set).
    /// 
    /// It has dropdowns for travel policy.
    /// </summary>
    internal abstract class DoAssignmentEffect<TAssignmentFactory> : StoryNodeEffect
        where TAssignmentFactory : AssignmentFactory
    {
        /// <summary>
        /// Refreshed each time references update, and null when the node has no game.
        /// </summary>
        private AssignmentDom AssignmentDom;

        /// <summary>
        /// Cached on the first Do that finds it. A failed lookup leaves it null, so the next Do
        /// tries again.
        /// </summary>
        protected TAssignmentFactory Factory
        {
            get;
            private set;
        }

        protected Link<Character> AssigneeLink
        {
            get;
            private set;
        }

        protected StoryEnumSelectionNode<DoAssignmentSetTravelPolicyEffect.TravelPolicy> TravelPolicy
        {
            get;
            private set;
        }

        public DoAssignmentEffect()
            : base(null,null)
        {
            AddFixedChild(AssigneeLink = new Link<Character>("Assignee"));
            AddFixedChild(TravelPolicy = new StoryEnumSelectionNode<DoAssignmentSetTravelPolicyEffect.TravelPolicy>("Travel Policy", 
                "If the policy is set to Moving but the assignee cannot move, the assignment will" + Environment.NewLine + "still be created but the policy will remain NotMoving"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            this.AssignmentDom = this.Game == null ? null : this.Game.Domains.Get<AssignmentDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            if (this.Factory == null)
            {
                // Dereferences AssignmentDom, so this relies on OnRefsUpdated having run with a
                // game.
                this.Factory = AssignmentDom.GetFactory<TAssignmentFactory>();
                if (this.Factory == null)
                {
                    return;
                }
            }

            var assignee = AssigneeLink.Get();
            // The assignee must belong to a house that currently has a head, otherwise nothing is
            // created.
            if (assignee == null || assignee.House == null || assignee.House.GetCurrentHead() == null)
            {
                return;
            }
            // Subclasses build the assignment. A null result ends Do with nothing to dispose.
            Assignment assignment = GetValidAssignment(assignee.House);
            if (assignment == null)
            {
                return;
            }

            // An ineligible assignee skips straight to disposal of the new assignment.
            if (assignment.CanBeAssignee(assignee))
            {
                assignment.SetAssignee(assignee);

                if (assignment.IsLocationSensitive)
                {
                    // Travel policy is applied only when the target is away from the home system
                    // or the location varies. Work at the home system leaves the travel state
                    // untouched.
                    if (assignment.GetTargetLocation() != assignee.House.HomeSystem || assignment.IsVariableLocation)
                    {
                        // An assignee who cannot move is forced to NotMoving, whatever the
                        // dropdown says.
                        if (!assignment.CanMove(assignment.Assignee))
                        {
                            assignment.SetAssigneeLocation(AssigneeLocation.NotMoving);
                        }
                        else
                        {
                            assignment.SetAssigneeLocation(TravelPolicy.GetSelectedItem() == DoAssignmentSetTravelPolicyEffect.TravelPolicy.Moving ? AssigneeLocation.Moving : AssigneeLocation.NotMoving);
                        }
                    }
                }
                
                // Only a valid assignment is executed and kept. Every other path after creation
                // falls through to Dispose.
                if (assignment.IsValid(null) == VisibleValidity.Valid)
                {
                    assignment.Do();
                    return;
                }
            }
            
            assignment.Dispose();
        }

        public override string GetDescriptionScript()
        {
            if (AssigneeLink.HasValue)
            {
                return GetDescriptionScriptValidated();
            }
            return null;
        }

        protected abstract string GetDescriptionScriptValidated();

        protected abstract Assignment GetValidAssignment(House house);
    }

    /// <summary>
    /// This effect allows a player to create and assign an assignment of the given type (regardless of whether
    /// or not the corresponding ForceAssignmentPrerequisite is already met, ensuring that the current character
    /// has an assignment set).
    /// 
    /// It has dropdowns for travel policy, and also a link to a target of the indicated type.
    /// </summary>
    internal abstract class DoAssignmentEffect<TAssignmentFactory, TTarget> : DoAssignmentEffect<TAssignmentFactory>
        where TAssignmentFactory : AssignmentFactory
        where TTarget : Entity
    {

        protected Link<TTarget> TargetLink
        {
            get;
            private set;
        }

        public DoAssignmentEffect()
            : base()
        {
            // The label is built from the target type's name; for example, a TTarget of House
            // gives 'Target House'.
            AddFixedChild(TargetLink = new Link<TTarget>("Target " + typeof(TTarget).Name));
        }

        public override string GetDescriptionScript()
        {
            // Both links must be set before a description is produced.
            if (AssigneeLink.HasValue && TargetLink.HasValue)
            {
                return GetDescriptionScriptValidated();
            }

            return null;
        }

        protected override Assignment GetValidAssignment(House house)
        {
            // A missing target yields no assignment, which makes Do return before anything is
            // created.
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
