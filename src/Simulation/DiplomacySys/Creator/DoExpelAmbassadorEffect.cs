/*
 * Story effect that has a linked ambassador expelled by the head of the house hosting them, by
 * handing the character to DiplomacyDom's expel event. An empty link makes it do nothing.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.DiplomacySys;
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Creator {
    internal class DoExpelAmbassadorEffect : StoryNodeEffect {
    private Link<Character> AmbassadorLink;
    private DiplomacyDom DiplomacyDom;
    public DoExpelAmbassadorEffect()
      : base(null, null) {
      this.HelpInfo = "The given ambassador is expelled by the head of their hosting house";
      this.AddFixedChild(this.AmbassadorLink = new Link<Character>("Ambassador", false));
    }
    protected override void OnRefsUpdated() {
      base.OnRefsUpdated();
      // Set to null when there is no game, and Do dereferences it after the null check on the
      // link.
      this.DiplomacyDom = this.Game == null ? null : this.Game.Domains.Get<DiplomacyDom>();
    }
    public override void Do(EventUpdate update, Decision decision) {
      Character ambassador = this.AmbassadorLink.Get();
      if (ambassador == null)
        return;
      this.DiplomacyDom.ExpelAmbassadorEvent.ExpelAmbassador(ambassador);
    }
    public override string GetDescriptionScript() {
      // Builds the description from the link even when it is empty.
      return this.AmbassadorLink.GetDescriptionScript() + " will be expelled";
    }
  }
}
