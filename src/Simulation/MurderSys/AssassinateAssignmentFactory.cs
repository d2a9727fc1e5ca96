/*
 * Configures the assassination assignment and lists the assassination assignments that can be
 * offered. The constructor sets the assignment's flags, cost, icon and tutorial lock. AI houses
 * get a filtered list of targets drawn from their head's known characters. The player gets either
 * every enabled known character or a single chosen target, and an assignee-driven action lets the
 * player start the assignment from a chosen agent. All candidates are obtained through
 * AssassinateAssignment.Get with this factory and the house.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys
{
    internal class AssassinateAssignmentFactory : AssignmentOnCharacterFactory
    {
        private RelationshipsDom RelationshipsDom;

        public AssassinateAssignmentFactory(Game game) 
            : base(game, "Murder.AssassinateAssignmentFactory", HouseRole.Security, typeof(AssassinateAssignment), "Murder.AssassinateAssignment.Title.Character")
        {
            // These flags are read by the assignment system: both the target's location security
            // and its personal security oppose the attempt, and the assignment stops when the
            // house's current head changes.
            IsLocationSensitive = true;
            IsVariableLocation = true;
            StopsIfCurrentHeadChanges = true;
            IsOpposedByTargetLocationSecurity = true;
            IsOpposedByTargetSecurity = true;
            CanTargetBeAssignee = false;
            IconID = "assignment_assassinate";

            UpdateImageKey = "shadymeeting";
            AdditionalStartCost = Cost.Money_Trivial;

            TutorialLock = RevisedTutorial.TutorialLock.IntrigueAssignments;
            // Cached here for the approval check in the AI filter.
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            // The difficulty shown comes from SecurityDom.SecretHardName, matching
            // AssassinationSecret's Hard base discovery difficulty.
            text.Append("Try to assassinate a chosen character. If we succeed, our involvement will become a secret of (",
                        SecurityDom.SecretHardName, ") difficulty.");
            text.Append(System.Environment.NewLine + "There is a chance that our agent will be caught in the attempt.");
        }

        /// <summary>
        /// Candidates come only from the current head's enabled known characters. Each must pass
        /// one of three tests, checked in order: being a ruler, the head's adjusted approval toward
        /// them being below -0.5, or being an heir in some ruling house. For example, approval -0.6
        /// qualifies a non-ruler while -0.5 does not.
        /// </summary>
        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
            Character hoH = house.GetCurrentHead();
            for (int i = 0; i < hoH.KnownCharacterList.Count; i++)
            {
                if (hoH.KnownCharacterList[i].IsEnabled)
                {
                    if (hoH.KnownCharacterList[i].IsRuler())
                    {
                        list.Add(AssassinateAssignment.Get(Game, this, house, hoH.KnownCharacterList[i]));
                    }
                    else if (RelationshipsDom.GetAdjApprovalTowards(hoH, hoH.KnownCharacterList[i]) < -0.5f)
                    {
                        list.Add(AssassinateAssignment.Get(Game, this, house, hoH.KnownCharacterList[i]));
                    }
                    else
                    {
                        // Checked last because it needs the inheritance component, which may be
                        // absent; a null component skips the character.
                        var inheritance = hoH.KnownCharacterList[i].Get<Inheritance.Components.CharacterInheritance>();
                        if (inheritance != null && inheritance.HighestRankingRulingHouseWhereHeir != null)
                        {
                            list.Add(AssassinateAssignment.Get(Game, this, house, hoH.KnownCharacterList[i]));
                        }
                    }
                }
            }
        }

        public override void AppendUnassignedValidPlayer(IList<Assignment> list)
        {
            // Unlike the AI path, no approval, ruler or heir filter applies here.
            for (int i = 0; i < Game.PlayerCharacter.KnownCharacterList.Count; i++)
            {
                if (Game.PlayerCharacter.KnownCharacterList[i].IsEnabled)
                {
                    list.Add(AssassinateAssignment.Get(Game, this, Game.PlayerHouse, Game.PlayerCharacter.KnownCharacterList[i]));
                }
            }
        }

        public override void AppendUnassignedPlayer(DomainComponentModel.Entity target, IList<Assignment> list)
        {
            Character character = target as Character;
            // The target must be an enabled Character other than the player character; any other
            // entity adds nothing.
            if (character != null && character.IsEnabled && !character.IsPlayerCharacter()) 
            {
                list.Add(AssassinateAssignment.Get(Game, this, Game.PlayerHouse, character));
            }
        }

        /// <summary>
        /// Returns a new action on each call; it builds the player house's assignment for the
        /// chosen target.
        /// </summary>
        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return new AssassinateAssigneeAction(Game, this, assignee);
        }

        private class AssassinateAssigneeAction : AssigneePlayerActionOnCharacter<AssassinateAssignmentFactory>
        {
            public AssassinateAssigneeAction(Game game, AssassinateAssignmentFactory factory, Character assignee)
                : base(game, factory, assignee) { }

            protected override AssignmentOnCharacter GetAssignment(Character targetCharacter)
            {
                return AssassinateAssignment.Get(Game, Factory, Game.PlayerHouse, targetCharacter);
            }
        }
    }
}
