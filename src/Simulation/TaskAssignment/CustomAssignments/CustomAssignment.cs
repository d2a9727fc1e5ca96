/*
 * Player-house assignment with no target besides the house, built from and driven by a
 * LimitedFixedAssignment definition held by its CustomAssignmentFactory. Instances come from an
 * object pool and are initialized for the player's house. Assignee validity adds the definition's
 * start-storylet mandatory check to the base rules. Do, stop and complete each forward to the
 * matching storylet, and text comes from the same definition.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    class CustomAssignment
        : Assignment,
        ICustomAssignmentWithReference
    {
        /// <summary>
        /// Takes a pooled instance, or creates one, then initializes it with the definition's text
        /// key and the player house, so the assignment always belongs to the player.
        /// </summary>
        public static CustomAssignment Get(Game game, CustomAssignmentFactory factory)
        {
            CustomAssignment customAssignment = DisposablePooledObject.Get(() => new CustomAssignment());
            customAssignment.InitializeAssignment(game, factory.LimitedFixedAssignment.TextKey, factory, game.PlayerHouse);
            return customAssignment;
        }

        public string ReferenceType
        {
            get
            {
                // Read through the factory on every access, so a definition swapped in by
                // ReplaceAssignmentIfEquivalent is picked up.
                return (Factory as CustomAssignmentFactory).LimitedFixedAssignment.ReferenceType;
            }
        }

        private CustomAssignment()
            : base()
        {
        }

        public override VisibleValidity CanBeAssignee(Character character, LazyText invalidReason = null)
        {
            // Base rules are checked first; any non-valid result is returned unchanged and the
            // definition is not consulted.
            VisibleValidity value = base.CanBeAssignee(character, invalidReason);
            if (value != VisibleValidity.Valid)
            {
                return value;
            }

            // Runs the start storylet's mandatory check for this character. A failure appends an
            // explanatory text only when the caller supplied a buffer.
            if (!(Factory as CustomAssignmentFactory).LimitedFixedAssignment.CanTrigger(character))
            {
                if (invalidReason != null)
                {
                    Game.ParsingManager.AppendParsedTextByKey("Assignment.CustomAssignment.Invalid.Assignee", "Character", character, invalidReason);
                }
                // The assignee is rejected but still shown, rather than hidden.
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            (Factory as CustomAssignmentFactory).LimitedFixedAssignment.AppendEffectDescription(text);
        }

        public override void Populate(Dictionary<string, object> textDictionary)
        {
            // Supplies the player character and house as the text variables for this assignment's
            // scripts.
            textDictionary["PlayerCharacter"] = Game.PlayerCharacter;
            textDictionary["PlayerHouse"] = Game.PlayerHouse;
        }

        public override Entity GetTargetEntity()
        {
            // The assignment's own house is reported as its target.
            return House;
        }

        protected override IAssignmentUtility GetUtility()
        {
            // Returns no utility object.
            return null;
        }

        /// <summary>
        /// Fires the definition's start storylet for the assignee.
        /// </summary>
        protected override void DoSpecific()
        {
            (Factory as CustomAssignmentFactory).LimitedFixedAssignment.Do(Assignee);
        }

        protected override void StopSpecific()
        {
            (Factory as CustomAssignmentFactory).LimitedFixedAssignment.Stop(Assignee);
        }

        protected override void CompleteSpecific()
        {
            (Factory as CustomAssignmentFactory).LimitedFixedAssignment.Complete(Assignee);
        }
    }
}
