/*
 * Editor node for a star-system flag effect that carries a rebellion probability with a short
 * summary and tooltip text. On load it registers a config under the node's text key, and Get looks
 * up the effect for a given system by that same key.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Creator {
  internal class RebellionRiskFlagEffectNode : FlagEffectNode<StarSystem> {
    private StoryNumberNode Probability;
    private StoryStringNode RiskSummary;
    private StoryStringNode RiskDescription;

    public RebellionRiskFlagEffectNode() {
      Serialization.TextKeyName = "RebellionRiskFlag";

      AddFixedChild(
        RiskSummary = new(
          size: StringPropertySize.Small,
          canBeEmpty: false,
          name: "Risk Summary"
        )
      );
      // The summary and tooltip are saved as text attributes named Summary and Description rather
      // than under their display names.
      RiskSummary.Serialization.IdentifierName = "Summary";
      RiskSummary.Serialization.Mode = SerializationMode.TextAttribute;

      AddFixedChild(
        RiskDescription = new(
          size: StringPropertySize.Medium,
          canBeEmpty: false,
          name: "Risk Tooltip"
        )
      );
      RiskDescription.Serialization.IdentifierName = "Description";
      RiskDescription.Serialization.Mode = SerializationMode.TextAttribute;

      AddFixedChild(
        Probability = new("Probability", 5, -100, 100)
      );
    }

    protected override void OnLoad(CreatorPack creatorPack) {
      base.OnLoad(creatorPack);
      // Probability is entered as a percentage and stored as a fraction, so 5 becomes 0.05.
      creatorPack.SetConfig(
        TextKey,
        new RebellionRiskFlagEffect.EffectConfig(Probability.GetValue() / 100f, TextKey)
      );
    }

    public override IFlagEffect Get(StarSystem starSystem) {
      // A null system yields no effect.
      return starSystem == null
        ? null
        : RebellionRiskFlagEffect.Get(Game, TextKey, starSystem);
    }
  }
}
