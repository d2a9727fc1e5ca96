/*
 * Story effect that takes a character off a fleet's command when the event fires. Both the fleet
 * and the character are resolved through fixed child links.
 */
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class DoRemoveCharacterFromFleetEffect : StoryNodeEffect
  {
    Link<Fleet> FleetLink;
    Link<Character> CharacterLink;

    public DoRemoveCharacterFromFleetEffect()
      : base(null, null)
    {
      this.AddFixedChild(this.FleetLink = new Link<Fleet>());
      this.AddFixedChild(this.CharacterLink = new Link<Character>());
    }

    /// <summary>
    /// Does nothing when either link resolves to null; the fleet is checked first, so the character
    /// link is only read once a fleet exists.
    /// </summary>
    public override void Do(EventUpdate update, Decision decision)
    {
      var fleet = this.FleetLink.Get();
      if (fleet == null)
        return;
      var character = this.CharacterLink.Get();
      if (character == null)
        return;

      // The removal is keyed by the character's house rather than by the character itself.
      fleet.RemoveCommander(character.House);
    }

    public override string GetDescriptionScript()
    {
      return this.CharacterLink.GetDescriptionScript() + " is removed from " + this.FleetLink.GetDescriptionScript();
    }
  }
}
