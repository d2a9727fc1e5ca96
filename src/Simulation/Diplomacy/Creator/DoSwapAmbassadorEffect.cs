/*
 * Story effect that makes an ambassador's own house head choose a replacement for them, with
 * authoring flags for charging a cost and for allowing the current ambassador to stay. At run time
 * it reads the linked ambassador and checks that the swap is allowed. It then hands both flags to
 * the DiplomacyDom swap event, which opens the choice.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using System;
namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy.Creator {
    internal class DoSwapAmbassadorEffect : StoryNodeEffect {
    private Link<Character> AmbassadorLink;
    private StoryBoolNode ApplyCost;
    private StoryBoolNode CanKeepCurrent;
    /// <summary>
    /// Resolved in OnRefsUpdated and used by Do without a null check.
    /// </summary>
    private Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom DiplomacyDom;
    public DoSwapAmbassadorEffect()
      : base(null, null) {
      this.HelpInfo = "The given ambassador will be swapped (by their house's current head) with \r\nanother character";
      this.AddFixedChild(this.AmbassadorLink = new Link<Character>("Ambassador", false));
      // Ignored when Can Keep Current is unticked; the cost rule in the swap event charges only when
      // keeping is allowed and cost is applied.
      this.AddFixedChild(this.ApplyCost = new StoryBoolNode("Apply Cost", "If true, the ambassador's head will be charged if the swap the ambassador" + Environment.NewLine + "(Only applicable if 'Can Keep Current' is ticked)", false));
      // When this is unticked, the head gets no choice to keep the ambassador and must pick one of
      // the candidates.
      this.AddFixedChild(this.CanKeepCurrent = new StoryBoolNode("Can Keep Current", "If true, the ambassador's head will also be allowed to keep them in place", false));
    }
    protected override void OnRefsUpdated() {
      this.DiplomacyDom = this.Game == null ? (Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom) null : this.Game.Domains.Get<Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom>();
    }
    public override void Do(EventUpdate update, Decision decision) {
      Character ambassador = this.AmbassadorLink.Get();
      // An empty link makes the effect do nothing.
      if (ambassador == null)
        return;
      // An invalid swap is skipped quietly here; the swap event's Do would also return early on
      // the same check.
      if (!this.DiplomacyDom.SwapAmbassador.CanSwapAmbassador(ambassador.GetCurrentHead(), ambassador))
        return;
      this.DiplomacyDom.SwapAmbassador.Do(ambassador.GetCurrentHead(), ambassador, this.ApplyCost.IsChecked, this.CanKeepCurrent.IsChecked);
    }
    public override string GetDescriptionScript() {
      // Gives null instead of text when no ambassador is linked.
      return this.AmbassadorLink.HasValue ? this.AmbassadorLink.GetDescriptionScript() + " is swapped with another ambassador" : null;
    }
  }
}
