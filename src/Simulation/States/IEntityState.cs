/*
 * A text element describing an entity state, with an importance flag and an integer group.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.States
{
    public interface IEntityState : ITextElement
    {
        [PublicAPI]
        bool IsImportant { get; }
        
        int Group { get; }
    }
}
