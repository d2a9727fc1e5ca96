/*
 * Carries a pregnancy event's mother, father and partial update, and adds an IsPregnant extension
 * on Character.
 */
namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    class CharacterPregnantEventArgs 
    {
        public readonly Character Mother;
        public readonly Character Father;
        public readonly EventUpdate PartialUpdate;

        public CharacterPregnantEventArgs(EventUpdate partialUpdate, Character mother, Character father) 
            : base()
        {
            PartialUpdate = partialUpdate;
            Mother = mother;
            Father = father;
        }
    }

    static class PregnancyExtensions 
    {
        /// <summary>
        /// Returns false when the character is null or has no PregnancyComponent; otherwise the
        /// component decides.
        /// </summary>
        public static bool IsPregnant(this Character character)
        {
            if (character != null) {
                var pregnancyComponent = character.Get<PregnancyComponent>();
                if (pregnancyComponent != null) {
                    return pregnancyComponent.IsPregnant();
                }
            }
            return false;
        }
    }
}
