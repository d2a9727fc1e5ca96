/*
 * Tracks the assignments a house has active and provides the player action that sends or recalls
 * an assignee. HouseAssignment keeps a list that is persisted through a property, exposes it
 * read-only after OnAttach, and lets callers add or remove entries.
 * MoveAssignmentPlayerActionFactory offers a MoveAssignmentPlayerAction to a player-house
 * character whose current assignment is location-sensitive and movable. Do toggles that assignment
 * between moving and not moving, and the displayed text is chosen from the current state.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    [AttachOnEnable(typeof(House), false)]
    [DetachOnDisable(true)]
    internal class HouseAssignment : HouseComponent, IPersistable, IIntegrityChecker, IDebugActionFactory
    {
        /// <summary>
        /// Loading replaces the backing list with a new List copied from the stored sequence.
        /// Saving hands out the backing list itself.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<Assignment> ActiveAssignmentList_Persistence
        {
            get { return _ActiveAssignmentList; }
            set { _ActiveAssignmentList = new List<Assignment>(value); }
        }        

        List<Assignment> _ActiveAssignmentList;
        /// <summary>
        /// Set only in OnAttach, so it stays null until the component is attached. IntegrityCheck
        /// reads it.
        /// </summary>
        public IList<Assignment> ActiveAssignmentList { get; private set; }
        
        public override void OnAttach()
        {
            base.OnAttach();
            // A new component has no loaded list, so an empty one is created here. After a load,
            // each stored assignment is relinked to the game's factory before anything uses it.
            if (_ActiveAssignmentList == null) { _ActiveAssignmentList = new List<Assignment>(); }
            // This is a read-only wrapper over the same list, so entries added or removed later
            // still show through it.
            ActiveAssignmentList = _ActiveAssignmentList.AsReadOnly();
            for (int i = 0; i < ActiveAssignmentList.Count; i++) { ActiveAssignmentList[i].RelinkFactoryAfterLoad(Game); }
        }
        
        public void IntegrityCheck(IntegrityReport report)
        {
            for (int i = 0; i < ActiveAssignmentList.Count; i++) { ActiveAssignmentList[i].IntegrityCheck(report); }
        }
        System.Collections.Generic.IEnumerable<DebugAction> IDebugActionFactory.GetDebugActions()
        {
            // Both debug actions run through AssignmentDom's AI for this house. Assign receives
            // null as its second argument.
            yield return new DebugAction("Assignments: AI", DebugVisibility.Internal, () => Game.Domains.Get<AssignmentDom>().AI.Assign(House, null));
            yield return new DebugAction("Assignments: Analysis", DebugVisibility.Internal, () => Game.Domains.Get<AssignmentDom>().AI.Analyze(House));            
        }

        /// <summary>
        /// Tracking an assignment that is already present does nothing, so each entry stays unique.
        /// Removing one that is absent also does nothing.
        /// </summary>
        public void TrackActiveAssignment(Assignment assignment) { if (!_ActiveAssignmentList.Contains(assignment)) { _ActiveAssignmentList.Add(assignment); } }
        public void RemoveActiveAssignment(Assignment assignment) { _ActiveAssignmentList.Remove(assignment); }
    }

    internal class MoveAssignmentPlayerAction : Actions.CharacterAction
    {
        private Assignment Assignment;
        public override string Name { get { return "Assignment.MoveAction"; } }
        public override Actions.Cost Cost { get { return AssignmentDom.ChangeAssigneeLocationCost; } }

        public MoveAssignmentPlayerAction(Game game, Assignment assignment)
            : base(game, game.PlayerCharacter)
        {
            this.Assignment = assignment;
            this.TutorialLock = RevisedTutorial.TutorialLock.AssignmentMoveAndStop;
        }

        public override string[] GetHierarchy()
        {
            return new[] { "House Management", "Current Assignments" };
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            var textDict = base.GetTextParameterDictionary();
            textDict["Assignment"] = Assignment;
            textDict["Assignee"] = Assignment.Assignee;
            textDict["StarSystem"] = Assignment.GetTargetLocation();
            textDict["HomeSystem"] = Assignment.House.HomeSystem;
            return textDict;
        }

        private static Memory.CachedStringOperation GetTitleScriptKeyBase = new Memory.CachedStringOperation(s => s + ".Title");
        private static Memory.CachedStringOperation GetDescriptionScriptKeyBase = new Memory.CachedStringOperation(s => s + ".Description");
        private static Memory.CachedStringOperation GetTitleScriptKeyCharacter = new Memory.CachedStringOperation(s => s + ".Character");

        /// <summary>
        /// The title key is the script key plus .Title, with .Character added when the context is a
        /// character, for example Assignment.MoveAction.Send.Title.Character. The string joining
        /// goes through cached string operations.
        /// </summary>
        protected override string GetTitleScriptKey(DomainComponentModel.Entity context)
        {
            var key = GetTitleScriptKeyBase.Map(GetScriptKey());
            return context is Character
                ? GetTitleScriptKeyCharacter.Map(key)
                : key;
        }

        protected override string GetDescriptionScriptKey()
        {
            return GetDescriptionScriptKeyBase.Map(GetScriptKey());
        }

        protected override bool IsValidSimple()
        {
            return Assignment.CanMove(Assignment.Assignee);
        }

        /// <summary>
        /// Toggles the state: Moving becomes NotMoving, and any other location state becomes
        /// Moving.
        /// </summary>
        public override void Do()
        {
            if (Assignment.AssigneeLocation == Simulation.TaskAssignment.AssigneeLocation.Moving)
                Assignment.SetAssigneeLocation(Simulation.TaskAssignment.AssigneeLocation.NotMoving);
            else
                Assignment.SetAssigneeLocation(Simulation.TaskAssignment.AssigneeLocation.Moving);
        }

        /// <summary>
        /// Picks the text for the change the toggle will make. While moving, a variable-location
        /// assignment whose assignee is at the home system reads Stay, and any other reads Recall.
        /// While not moving, a variable-location assignment whose assignee is already at the target
        /// reads FollowWhenNecessary, and any other reads Send.
        /// </summary>
        private string GetScriptKey()
        {
            if (Assignment.AssigneeLocation == Simulation.TaskAssignment.AssigneeLocation.Moving)
            {
                if (Assignment.IsVariableLocation && Assignment.Assignee.Location == Assignment.House.HomeSystem)
                    return "Assignment.MoveAction.Stay";
                else
                    return "Assignment.MoveAction.Recall";
            }
            else
            {
                if (Assignment.IsVariableLocation && Assignment.Assignee.Location == Assignment.GetTargetLocation())
                    return "Assignment.MoveAction.FollowWhenNecessary";
                else
                    return "Assignment.MoveAction.Send";
            }
        }
    }

    internal class MoveAssignmentPlayerActionFactory : Actions.PlayerActionFactory
    {
        public MoveAssignmentPlayerActionFactory(Game game) : base(game) { }

        public override IEnumerable<Actions.ICharacterAction> GetActions(Character character)
        {
            // Only characters of the player's house get this action, and at most one is yielded,
            // for the character's current assignment.
            if (character.House.IsPlayerHouse())
            {
                var assignment = character.Get<CharacterAssignment>();
                if (assignment != null
                    && assignment.CurrentAssignment != null
                    && assignment.CurrentAssignment.IsLocationSensitive
                    && assignment.CurrentAssignment.CanMove(character))
                {
                    yield return new MoveAssignmentPlayerAction(Game, assignment.CurrentAssignment);
                }
            }
        }
    }
}
