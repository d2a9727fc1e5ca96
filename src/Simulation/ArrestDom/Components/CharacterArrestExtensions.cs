/*
 * Null-tolerant arrest check: false for a null character or one with no CharacterArrest component.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components {
    static class CharacterArrestExtensions {

        public static bool IsUnderArrest(this Character character) {
            CharacterArrest arrest;
            return character != null && ((arrest = character.Get<CharacterArrest>()) != null && arrest.IsUnderArrest);
        }

    }
}
