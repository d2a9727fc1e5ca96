/*
 * Describes and lists Improve Relations assignments, building each candidate through
 * ImproveRelationsAssignment.Get. AI houses get one candidate for each enabled ruler their head
 * knows. The player gets candidates for enabled known characters outside the player house, for one
 * chosen character, or through an assignee-driven action. The constructor sets the assignment's
 * settings, such as its diplomacy role, target restrictions and tutorial lock.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy {
  class ImproveRelationsAssignmentFactory : AssignmentOnCharacterFactory {
    public ImproveRelationsAssignmentFactory(Game game) : base(game, "Diplomacy.ImproveRelationsAssignmentFactory", HouseRole.Diplomacy, typeof(ImproveRelationsAssignment), "Diplomacy.ImproveRelationsAssignment.Title.Character") {
      IsLocationSensitive = true;
      StopsIfCurrentHeadChanges = true;
      CanOnlyTargetNonHouseMembers = true;
      IconID = "stateambassador";
      UpdateImageKey = "feastfriendly";
      TutorialLock = TutorialLock.ImproveRelationsAssignment;
    }

    public override void AppendEffectDescription(LazyText text, TextContext context) {
      text.Append("Choose another character and gain a bonus to their opinion of you");
    }

    public override void AppendUnassignedFilteredAI(House house, System.Collections.Generic.IList<Assignment> list) {
      // Houses without a current head get no candidates.
      var ruler = house.GetCurrentHead();
      if (ruler != null) {
        for (int i = 0; i < ruler.KnownCharacterList.Count; i++) {
          var knownCharacter = ruler.KnownCharacterList[i];
          // AI candidates are limited to enabled characters who are rulers; one pooled assignment
          // is built per match.
          if (knownCharacter.IsEnabled && knownCharacter.IsRuler()) {
            list.Add(ImproveRelationsAssignment.Get(Game, this, house, knownCharacter));
          }
        }
      }
    }

    public override void AppendUnassignedValidPlayer(System.Collections.Generic.IList<Assignment> list) {
      for (int i = 0; i < Game.PlayerCharacter.KnownCharacterList.Count; i++) {
        // Player candidates skip characters of the player's own house but need not be rulers.
        if (Game.PlayerCharacter.KnownCharacterList[i].IsEnabled && !Game.PlayerCharacter.KnownCharacterList[i].House.IsPlayerHouse()) {
          list.Add(ImproveRelationsAssignment.Get(Game, this, Game.PlayerHouse, Game.PlayerCharacter.KnownCharacterList[i]));
        }
      }
    }

    public override void AppendUnassignedPlayer(Entity target, System.Collections.Generic.IList<Assignment> list) {
      var character = target as Character;
      // A single chosen target must be a character other than the player, known to the player and
      // enabled; anything else adds nothing.
      if (character != null && !character.IsPlayerCharacter() && Game.PlayerCharacter.IsAwareOf(character) && character.IsEnabled) {
        list.Add(ImproveRelationsAssignment.Get(Game, this, Game.PlayerHouse, character));
      }
    }

    public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee) {
      return new ImproveRelationsAssigneeAction(Game, this, assignee);
    }

    class ImproveRelationsAssigneeAction : AssigneePlayerActionOnCharacter<ImproveRelationsAssignmentFactory> {
      public ImproveRelationsAssigneeAction(Game game, ImproveRelationsAssignmentFactory factory, Character assignee) : base(game, factory, assignee) {
      }

      protected override AssignmentOnCharacter GetAssignment(Character targetCharacter) {
        // Assignments made by the assignee action always belong to the player's house.
        return ImproveRelationsAssignment.Get(Game, Factory, Game.PlayerHouse, targetCharacter);
      }
    }
  }
}
