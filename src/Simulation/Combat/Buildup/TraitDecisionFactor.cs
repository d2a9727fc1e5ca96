/*
 * Builds a pooled decision factor worth the scalar when the character has the given trait type and
 * 0 otherwise, labelled with the trait and its text.
 */
using System;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup
{
    /// <summary>
    /// Selects based on trait.
    /// </summary>
    class TraitDecisionFactor : DecisionLogicFactor
    {
        public static TraitDecisionFactor Get(Game game, Character character, Type traitType, float scalar = 1)
        {
            var factor = DisposablePooledObject.Get(() => new TraitDecisionFactor(), 128);
            // The trait object is used only for the label. The value depends solely on whether the
            // character has the trait type.
            var trait = game.Domains.Get<Traits.TraitDom>().GetTrait(traitType);
            var value = character.Get<Traits.CharacterTraits>().Is(traitType) ? scalar : 0;
            factor.InitializeDecisionLogicFactor(game, value, "DecisionLogicFactor.Trait", trait, trait.Text);
            return factor;
        }
    }
}
