/*
 * Passes a secret when its effective discovery difficulty equals the value picked in a fixed enum
 * selection child. It describes itself using that value's display name from the security domain.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    [PublicAPI]
    internal class IsDiscoveryDifficultyFilter : ComplexFilter<Secret>
    {
        public IsDiscoveryDifficultyFilter() : base((string) null)
        {
            // The selection node is registered as a fixed child, and both PassesFilter and
            // GetDescriptionScript read its currently selected item.
            AddFixedChild(SecretDiscoveryDifficultySelection = new StoryEnumSelectionNode<SecretDiscoveryDifficulty>());
        }

        private readonly StoryEnumSelectionNode<SecretDiscoveryDifficulty>
        SecretDiscoveryDifficultySelection;

        public override bool PassesFilter(Secret secret)
        {
            // Uses exact enum equality on the effective value, so a secret passes only when the
            // two difficulties are identical.
            return secret.EffectiveDiscoveryDifficulty
                == SecretDiscoveryDifficultySelection.GetSelectedItem();
        }

        public override string GetDescriptionScript()
        {
            return Parameters.Format(
                "Prediction.Filter.IsDiscoveryDifficulty",
                "Difficulty",
                SecurityDom.GetName(SecretDiscoveryDifficultySelection.GetSelectedItem()));
        }
    }
}
