/*
 * Builds tax-improvement assignments in which a house works on one of its vassal houses, each
 * created through ImproveTaxAssignment.Get. AI houses get one candidate per vassal ruling house,
 * but only when they are leading. The player gets candidates from whatever entity was selected,
 * once it resolves to a vassal house of the player. An assignee-driven action lets the player
 * start from a character and pick the target house afterwards. The constructor fixes the role,
 * target rules and presentation that the base factory works with.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    [UsedImplicitly]
    internal class ImproveTaxAssignmentFactory : AssignmentOnHouseFactory
    {
        public ImproveTaxAssignmentFactory(Game game) : base(game, "Economy.ImproveTaxAssignmentFactory", HouseRole.Administration, typeof(ImproveTaxAssignment), "Economy.ImproveTaxAssignment.Title.Character")
        {
            IsLocationSensitive = true;
            CanOnlyTargetVassalHouses = true;
            MinimumHouseType = HouseType.Leading;
            IconID = "assignment_improvetax";
            UpdateImageKey = "overseer";
            TutorialLock = TutorialLock.AssistTaxAssignment;
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.Append("Bonus to the tax collected from a chosen vassal");
        }

        public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
        {
            // Houses that are not leading propose nothing on the AI path.
            if (house.IsLeading())
            {
                // The traversal result is disposed at the end of this block, so only the houses
                // passed on as assignment targets outlive it.
                using (var vassalHouses = CoreDom.Traversal.GetVassalRulingHouses(house))
                {
                    for (int i = 0; i < vassalHouses.Count; i++)
                    {
                        list.Add(ImproveTaxAssignment.Get(Game, this, house, vassalHouses[i]));
                    }
                }
            }
        }

        public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
        {
            var targetHouse = target as House;
            // A selected house qualifies only when the player house is its direct master.
            if (targetHouse != null && CoreDom.Traversal.GetMaster(targetHouse) == Game.PlayerHouse)
            {
                list.Add(ImproveTaxAssignment.Get(Game, this, Game.PlayerHouse, targetHouse));
            }

            var targetCharacter = target as Character;
            // A selected character counts only if it is a ruler whose master is the player's
            // current head; the assignment then targets that character's house.
            if (targetCharacter != null && targetCharacter.IsRuler() && CoreDom.Traversal.GetMaster(targetCharacter) == Game.PlayerHouse.GetCurrentHead())
            {
                list.Add(ImproveTaxAssignment.Get(Game, this, Game.PlayerHouse, targetCharacter.House));
            }

            var targetSystem = target as StarSystem;
            // A system with no ruling house yields no candidate.
            if (targetSystem != null && targetSystem.RulingHouse != null)
            {
                if (CoreDom.Traversal.GetMaster(targetSystem.RulingHouse) == Game.PlayerHouse)
                {
                    list.Add(ImproveTaxAssignment.Get(Game, this, Game.PlayerHouse, targetSystem.RulingHouse));
                }
                else if (CoreDom.Traversal.IsDirectOrIndirectMaster(Game.PlayerHouse, targetSystem.RulingHouse))
                {
                    // When the player is a more distant master, the target becomes the ruling
                    // house's own master, one link closer to the player. For example, if the
                    // player is master of A and A is master of B, selecting a system ruled by B
                    // targets A.
                    list.Add(ImproveTaxAssignment.Get(Game, this, Game.PlayerHouse, CoreDom.Traversal.GetMaster(targetSystem.RulingHouse)));   
                }
            }
        }

        public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
        {
            return new ImproveTaxAssigneeAction(Game, this, assignee);
        }

        private class ImproveTaxAssigneeAction : AssigneePlayerActionOnHouse<ImproveTaxAssignmentFactory>
        {
            public ImproveTaxAssigneeAction(Game game, ImproveTaxAssignmentFactory factory, Character assignee) : base(game, factory, assignee)
            {
            }

            protected override AssignmentOnHouse GetAssignment(House targetHouse)
            {
                // The player house is always the owner, and the target is whichever house the
                // assignee picks.
                return ImproveTaxAssignment.Get(Game, Factory, Game.PlayerHouse, targetHouse);
            }
        }
    }
}
