/*
 * Pooled opinion flag effect that lowers approval by a fixed 0.1 toward members of one house who
 * are in debt. Get takes an instance from the pool and binds the house, which is its only
 * persisted field. OnRelease clears that field so a reused instance starts unbound. Per-character
 * approval looks at the target's own wealth, while general approval looks at the house's current
 * head.
 */
using System.Diagnostics.CodeAnalysis;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Emotions {
  [SuppressMessage("ReSharper", "RedundantNameQualifier")]
  [SuppressMessage("ReSharper", "RedundantCast")]
  internal class HouseInPovertyOpinionFlagEffect
    : DisposablePooledObject, IOpinionFlagEffect {
    private const float Approval = -0.1f;

    [PersistableField]
    private House House;

    public static HouseInPovertyOpinionFlagEffect Get(House house) {
      var effect = Get<HouseInPovertyOpinionFlagEffect>(() => new HouseInPovertyOpinionFlagEffect());
      effect.House = house;
      return effect;
    }

    private HouseInPovertyOpinionFlagEffect() {}

    protected override void OnRelease() {
      base.OnRelease();
      House = null;
    }

    public bool IsApplicableTo(Character sourceCharacter, Character targetCharacter) {
      // Applies only to current characters in the bound house; the source character plays no part.
      return targetCharacter.House == House && targetCharacter.IsCurrent();
    }

    public float GetApproval(Character sourceCharacter, Character targetCharacter) {
      var characterEconomy = targetCharacter.Get<Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy>();
      // Only strictly negative wealth gives the penalty, so zero wealth counts as not poor. A
      // character with no economy component gives 0.
      if (characterEconomy != null && characterEconomy.Wealth < 0) {
        return Approval;
      }

      return 0;
    }

    public LazyText GetApprovalDescription() {
      return LazyText.Get("House In Poverty");
    }

    public float GetGeneralApproval() {
      Character head = House.GetCurrentHead();
      // With no current head, the general approval is 0.
      if (head != null) {
        var characterEconomy = head.Get<Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy>();
        if (characterEconomy != null && characterEconomy.Wealth < 0) {
          return Approval;
        }
      }

      return 0;
    }

    public LazyText GetDescription() {
      return LazyText.Get("House In Poverty");
    }

    // Do nothing
    public void Added() {}
    public void Removed() {}
  }
}
