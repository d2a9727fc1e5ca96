/*
 * Builds a pooled decision factor from the character's median peer approval, as reported by the
 * politics domain, with a scalar and bias applied.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup
{
    /// <summary>
    /// Selects the median of all peer approvals.
    /// </summary>
    class MedianApprovalDecisionFactor : DecisionLogicFactor
    {

        public static MedianApprovalDecisionFactor Get(Game game, Character character, float scalar = 1, float bias = 0)
        {
            var factor = DisposablePooledObject.Get(() => new MedianApprovalDecisionFactor(), 128);
            // The scalar is applied before the bias. For example, a median of 40 with scalar 0.5
            // and bias 2 gives 22.
            var value = game.Domains.Get<Politics.PoliticsDom>().PoliticalBase.GetMedianApproval(character) * scalar + bias;
            factor.InitializeDecisionLogicFactor(game, value, "DecisionLogicFactor.MedianApproval");
            return factor;
        }
    }
}
