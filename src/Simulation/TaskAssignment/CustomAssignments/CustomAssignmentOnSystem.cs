/*
 * Player-house assignment aimed at a target star system, driven by a
 * LimitedFixedAssignmentOnSystem held by its factory. Pooled instances are initialized with the
 * player house and the target system. Assignee validity adds the definition's check for that
 * assignee-and-system pair to the base rules. Do, stop, complete and the effect text pass the
 * system with the assignee, and the system is exposed to text scripts as "Target".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    class CustomAssignmentOnSystem
        : AssignmentOnSystem,
        ICustomAssignmentWithReference
    {
        /// <summary>
        /// Takes or creates a pooled instance and binds it to the player house and the given target
        /// system.
        /// </summary>
        public static CustomAssignmentOnSystem Get(Game game, CustomAssignmentOnSystemFactory factory, StarSystem targetSystem)
        {
            CustomAssignmentOnSystem customAssignment = DisposablePooledObject.Get(() => new CustomAssignmentOnSystem());
            customAssignment.InitializeAssignmentOnSystem(game, factory.LimitedFixedAssignment.TextKey, factory, game.PlayerHouse, targetSystem);
            return customAssignment;
        }

        public string ReferenceType
        {
            get
            {
                // Read through the factory on each access, so a replaced definition is used.
                return (Factory as CustomAssignmentOnSystemFactory).LimitedFixedAssignment.ReferenceType;
            }
        }

        private CustomAssignmentOnSystem()
            : base()
        {
        }

        public override VisibleValidity CanBeAssignee(Character character, LazyText invalidReason = null)
        {
            // A non-valid base verdict short-circuits, so the definition is consulted only for
            // characters the base rules accept.
            VisibleValidity value = base.CanBeAssignee(character, invalidReason);
            if (value != VisibleValidity.Valid)
            {
                return value;
            }

            // Runs the start storylet's mandatory check with the assignee and the target system
            // bound. Text is appended only if a buffer was supplied.
            if (!(Factory as CustomAssignmentOnSystemFactory).LimitedFixedAssignment.CanTrigger(character, TargetSystem))
            {
                if (invalidReason != null)
                {
                    Game.ParsingManager.AppendParsedTextByKey("Assignment.CustomAssignment.Invalid.Assignee", "Character", character, invalidReason);
                }
                // The rejected assignee is still shown, not hidden.
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Receives the bound target system, whereas the factory's description passes null.
        /// </summary>
        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            (Factory as CustomAssignmentOnSystemFactory).LimitedFixedAssignment.AppendEffectDescription(text, TargetSystem);
        }

        public override void Populate(Dictionary<string, object> textDictionary)
        {
            textDictionary["PlayerCharacter"] = Game.PlayerCharacter;
            textDictionary["PlayerHouse"] = Game.PlayerHouse;
            // Adds the target system for text scripts, next to the player character and house.
            textDictionary["Target"] = TargetSystem;
        }

        protected override IAssignmentUtility GetUtility()
        {
            // Returns no utility object.
            return null;
        }

        /// <summary>
        /// Fires the definition's start storylet for the assignee and target system.
        /// </summary>
        protected override void DoSpecific()
        {
            (Factory as CustomAssignmentOnSystemFactory).LimitedFixedAssignment.Do(Assignee, TargetSystem);
        }

        protected override void StopSpecific()
        {
            (Factory as CustomAssignmentOnSystemFactory).LimitedFixedAssignment.Stop(Assignee, TargetSystem);
        }

        protected override void CompleteSpecific()
        {
            (Factory as CustomAssignmentOnSystemFactory).LimitedFixedAssignment.Complete(Assignee, TargetSystem);
        }
    }
}
