/*
 * Configures the frame-for-crime assignment type and supplies its candidate assignments. AI houses
 * get one candidate for each enabled ruler their head knows. The player gets every enabled known
 * character, or a single chosen target, and can also start from a chosen assignee through a nested
 * action. Every candidate is built by FrameForCrimeAssignment.Get and so comes from that pool.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.FrameForCrime
{
    internal class FrameForCrimeAssignmentFactory : AssignmentOnCharacterFactory
    {
        /// <summary>
        /// An action that starts from a chosen assignee. The target is supplied later, and the
        /// assignment always belongs to the player house.
        /// </summary>
        private class FrameForCrimeAssigneAction : AssigneePlayerActionOnCharacter<FrameForCrimeAssignmentFactory>
        {
            public FrameForCrimeAssigneAction(Game game, FrameForCrimeAssignmentFactory factory, Character assignee) : 
                base(game, factory, assignee)
            {
            }

            protected override AssignmentOnCharacter GetAssignment(Character targetCharacter)
            {
                return FrameForCrimeAssignment.Get(Game, Factory, Game.PlayerHouse, targetCharacter);
            }
        }

        /// <summary>
        /// Passes the Diplomacy house role, the assignment type and its title key to the base
        /// factory. The flags below also bar the target from being its own assignee and stop the
        /// assignment when the house head changes.
        /// </summary>
        public FrameForCrimeAssignmentFactory(Game game) : 
            base(game, "Morality.FrameForCrimeAssignmentFactory", HouseRole.Diplomacy, typeof(FrameForCrimeAssignment), "Morality.FrameForCrimeAssignment.Title.Character")
        {
            IsLocationSensitive = true;
            IsVariableLocation = true;
            StopsIfCurrentHeadChanges = true;
            IsOpposedByTargetLocationSecurity = true;
            CanTargetBeAssignee = false;

            IconID = "assignment_fabricatecrime";
            UpdateImageKey = "shadymeeting";

            AdditionalStartCost = Cost.Money_Trivial;

            TutorialLock = TutorialLock.IntrigueAssignments;
        }

        /// <summary>
        /// A generic description with no target, unlike the assignment's own text, which names the
        /// target and the chances.
        /// </summary>
        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.Append("Choose another character. We will try to have them falsely accused for an injustice ");
            MoralActOutcomeView.AppendIcon(text, MoralActType.ThouShaltNot);
            text.Append(" if they are a ruler, or a crime ");
            MoralActOutcomeView.AppendIcon(text, MoralActType.Crime);
            text.Append(" otherwise. If we succeed, our involvement will become a secret of (").Append(SecurityDom.SecretHardName).
                Append(") difficulty.");
            text.Append(Environment.NewLine + "There is a chance that our agent will be caught in the attempt.");
        }

        /// <summary>
        /// The AI list covers only enabled rulers known to the house head, so AI houses never get
        /// non-ruler candidates here.
        /// </summary>
        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
            Character currentHead = house.GetCurrentHead();
            for (int i = 0; i < currentHead.KnownCharacterList.Count; i++)
            {
                if (currentHead.KnownCharacterList[i].IsEnabled &&
                    currentHead.KnownCharacterList[i].IsRuler())
                {
                    list.Add(FrameForCrimeAssignment.Get(Game, this, house, currentHead.KnownCharacterList[i]));
                }
            }
        }

        /// <summary>
        /// Unlike the AI list, every enabled known character qualifies, whether ruler or not.
        /// </summary>
        public override void AppendUnassignedValidPlayer(IList<Assignment> list)
        {
            for (int i = 0; i < Game.PlayerCharacter.KnownCharacterList.Count; i++)
            {
                if (Game.PlayerCharacter.KnownCharacterList[i].IsEnabled)
                {
                    list.Add(FrameForCrimeAssignment.Get(Game, this, Game.PlayerHouse, Game.PlayerCharacter.KnownCharacterList[i]));
                }
            }
        }

        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
        {
            // Non-character targets, the player character and disabled characters produce no
            // candidate.
            var c = target as Character;
            if (c != null && c.IsPlayerCharacter() == false && c.IsEnabled)
            {
                list.Add(FrameForCrimeAssignment.Get(Game, this, Game.PlayerHouse, c));
            }
        }

        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return new FrameForCrimeAssigneAction(Game, this, assignee);
        }
    }
}
