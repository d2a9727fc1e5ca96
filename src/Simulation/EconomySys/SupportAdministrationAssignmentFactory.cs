/*
 * Assignment factory for the support administration task, filled by the technology house role and
 * not tied to a location. AI houses get an unassigned assignment only while they are leading. For
 * the player, the target entity is read as a house and gets one only if it is the player house.
 * The assignee-driven player action builds the same assignment for the game's player house.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys {
  internal class SupportAdministrationAssignmentFactory : AssignmentFactory {
    public SupportAdministrationAssignmentFactory(Game game)
      : base(
        game,
        "Economy.SupportAdministrationAssignmentFactory",
        HouseRole.Technology,
        typeof(SupportAdministrationAssignment),
        "Economy.SupportAdministrationAssignment.Title"
      ) {
      // Settings for the assignment system: the assignment does not depend on location, is gated
      // by the vassal-monitoring tutorial lock, and uses the overseer image for updates.
      IsLocationSensitive = false;
      TutorialLock = TutorialLock.MonitorVassalsAssignment;
      UpdateImageKey = "overseer";
    }

    public override void AppendEffectDescription(LazyText text, TextContext context) {
      // Supplies only the description text; the bonus itself is not applied here.
      text.Append("Bonus to Vassal Limit");
    }

    public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list) {
      if (house.IsLeading()) {
        list.Add(SupportAdministrationAssignment.Get(Game, this, house));
      }
    }

    public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list) {
      // An entity that is not a House becomes null after this cast.
      var house = target as House;
      if (house.IsPlayerHouse()) {
        list.Add(SupportAdministrationAssignment.Get(Game, this, house));
      }
    }

    public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee) {
      return new SupportAdministrationAssigneeAction(Game, this, assignee);
    }

    /// <summary>
    /// Player action started from a chosen assignee. Its assignment always targets
    /// Game.PlayerHouse.
    /// </summary>
    private class SupportAdministrationAssigneeAction
      : AssigneePlayerAction<SupportAdministrationAssignmentFactory> {
      public SupportAdministrationAssigneeAction(
        Game game,
        SupportAdministrationAssignmentFactory factory,
        Character assignee
      )
        : base(game, factory, assignee) {}

      protected override Assignment GetAssignment() {
        return SupportAdministrationAssignment.Get(Game, Factory, Game.PlayerHouse);
      }
    }
  }
}
