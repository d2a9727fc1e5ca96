/*
 * A text element carrying a modifier operation and the amount it applies with.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Emotion
{
    public interface IFeelingModifier : ITextElement
    {
        [PublicAPI] FeelingModifierOperation Operation { get; }
        [PublicAPI] float Amount { get; }
    }
}
