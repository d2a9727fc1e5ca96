/*
 * Scores how strongly a head is charged against a target, then reshapes that score by the
 * character's own moral leanings through AdjMoralStrength.AdjustOpinion. An unadjusted
 * ChargedAgainst node is added as a child, but GetValue computes through base.GetValue and not
 * through that child.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI
{
    class AdjChargedAgainst : ChargedAgainst
    {
        public AdjChargedAgainst(Game game, string charMKey, string targetCharMKey)
            : base(game, charMKey, targetCharMKey)
        {
            AddChildNode(new ChargedAgainst(game, charMKey, targetCharMKey));
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            return LazyText.Get(base.GetName(context), " (adjusted for RuleBreaker/Honorable)");
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            Character char_ = context.GetCharacter(CharMKey);

            // The raw score comes from the base class, so any context gap that makes it 0 still
            // reaches AdjustOpinion as 0.
            return AdjMoralStrength.AdjustOpinion(char_, base.GetValue(context));
        }
    }
}
