/*
 * Story effect that makes a star system rebel, optionally led by a chosen house, with an optional
 * blamed character and a surprise flag.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Creator {
  internal class DoSystemRebellionEffect : StoryNodeEffect {
    public DoSystemRebellionEffect() {
      AddFixedChild(StarSystemLink = new Link<StarSystem>());
      AddFixedChild(
        HouseLink = new Link<House>(
          name: "House",
          helpInfo: "Set this if you want a specific house on the system to lead the rebellion",
          canBeEmpty: true
        )
      );
      AddFixedChild(
        BlamedCharacterLink = new Link<Character>(
          name: "Blamed Character",
          helpInfo: "If left unset, this will default to the head of the rebellion house",
          canBeEmpty: true
        )
      );
      AddFixedChild(IsSurprise = new StoryBoolNode("Is Surprise"));
    }

    /// <summary>
    /// PoliticsDom is resolved here and becomes null without a game, so Do relies on the refs
    /// having been updated with one.
    /// </summary>
    protected override void OnRefsUpdated() {
      PoliticsDom = Game?.Domains.Get<PoliticsDom>();
    }

    public override void Do(EventUpdate update, Decision decision) {
      var starSystem = StarSystemLink.Get();
      // An unset or unpopulated system makes the effect do nothing.
      if (starSystem == null || !starSystem.IsPopulated()) {
        return;
      }

      var house = HouseLink.Get();
      // A house is used only if it is set, lives on this system and is not the ruling house;
      // otherwise the rebellion is started for the system without naming one.
      if (house == null || house.HomeSystem != starSystem || house.IsRuling()) {
        PoliticsDom.SystemRebellion.Do(starSystem, isSurprise: IsSurprise.IsChecked);
        return;
      }

      // An unset blamed character falls back to the house's current head; no claim is championed
      // and no threatened outcomes are passed.
      var blamedCharacter = BlamedCharacterLink.Get() ?? house.GetCurrentHead();
      PoliticsDom.SystemRebellion.Do(
        rebelHouse: house,
        blamedCharacter: blamedCharacter,
        championedClaim: null,
        threatenedRebellionOutcomes: null,
        isSurprise: IsSurprise.IsChecked
      );
    }

    public override string GetDescriptionScript() {
      // No description until a system is linked.
      if (!StarSystemLink.HasValue) {
        return null;
      }

      return $"{StarSystemLink.GetDescriptionScript()} rebels";
    }

    private Link<StarSystem> StarSystemLink;
    private Link<House> HouseLink;
    private Link<Character> BlamedCharacterLink;
    private StoryBoolNode IsSurprise;
    private PoliticsDom PoliticsDom;
  }
}
