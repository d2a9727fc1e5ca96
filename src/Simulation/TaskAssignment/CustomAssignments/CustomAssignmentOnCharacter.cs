/*
 * Player-house assignment aimed at a target character, driven by a
 * LimitedFixedAssignmentOnCharacter held by its factory. Pooled instances are initialized with the
 * player house and the target character. Assignee validity adds the definition's check for that
 * assignee-and-target pair to the base rules. Do, stop, complete and the effect text all forward
 * the target along with the assignee, and the target is exposed to text scripts as "Target".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    class CustomAssignmentOnCharacter
        : AssignmentOnCharacter,
        ICustomAssignmentWithReference
    {
        /// <summary>
        /// Takes or creates a pooled instance and binds it to the player house and the given target
        /// character.
        /// </summary>
        public static CustomAssignmentOnCharacter Get(Game game, CustomAssignmentOnCharacterFactory factory, Character targetCharacter)
        {
            CustomAssignmentOnCharacter customAssignment = DisposablePooledObject.Get(() => new CustomAssignmentOnCharacter());
            customAssignment.InitializeAssignmentOnCharacter(game, factory.LimitedFixedAssignment.TextKey, factory, game.PlayerHouse, targetCharacter);
            return customAssignment;
        }

        public string ReferenceType
        {
            get
            {
                // Read through the factory each time, so a replaced definition is reflected.
                return (Factory as CustomAssignmentOnCharacterFactory).LimitedFixedAssignment.ReferenceType;
            }
        }

        private CustomAssignmentOnCharacter()
            : base()
        {
        }

        public override VisibleValidity CanBeAssignee(Character character, LazyText invalidReason = null)
        {
            // Any non-valid base verdict is returned without running the definition's check.
            VisibleValidity value = base.CanBeAssignee(character, invalidReason);
            if (value != VisibleValidity.Valid)
            {
                return value;
            }

            // Uses the start storylet's mandatory check with both assignee and target bound. A
            // failure adds text only if a buffer was passed.
            if (!(Factory as CustomAssignmentOnCharacterFactory).LimitedFixedAssignment.CanTrigger(character, TargetCharacter))
            {
                if (invalidReason != null)
                {
                    Game.ParsingManager.AppendParsedTextByKey("Assignment.CustomAssignment.Invalid.Assignee", "Character", character, invalidReason);
                }
                // The rejected assignee is still shown rather than hidden.
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Unlike the factory, which passes a null target, the description here receives the bound
        /// target character.
        /// </summary>
        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            (Factory as CustomAssignmentOnCharacterFactory).LimitedFixedAssignment.AppendEffectDescription(text, TargetCharacter);
        }

        public override void Populate(Dictionary<string, object> textDictionary)
        {
            textDictionary["PlayerCharacter"] = Game.PlayerCharacter;
            textDictionary["PlayerHouse"] = Game.PlayerHouse;
            // Adds the target character for text scripts, next to the player character and house.
            textDictionary["Target"] = TargetCharacter;
        }

        protected override IAssignmentUtility GetUtility()
        {
            // Returns no utility object.
            return null;
        }

        /// <summary>
        /// Starts the definition's start storylet with the assignee and the target.
        /// </summary>
        protected override void DoSpecific()
        {
            (Factory as CustomAssignmentOnCharacterFactory).LimitedFixedAssignment.Do(Assignee, TargetCharacter);
        }

        protected override void StopSpecific()
        {
            (Factory as CustomAssignmentOnCharacterFactory).LimitedFixedAssignment.Stop(Assignee, TargetCharacter);
        }

        protected override void CompleteSpecific()
        {
            (Factory as CustomAssignmentOnCharacterFactory).LimitedFixedAssignment.Complete(Assignee, TargetCharacter);
        }
    }
}
