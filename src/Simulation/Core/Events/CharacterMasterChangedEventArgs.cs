/*
 * Pooled payload for a character's master change. Get takes an instance from the pool, building
 * one with the factory when needed, and fills the character with its previous and new masters.
 * OnRelease clears all three references so that a reused instance holds no old characters.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    class CharacterMasterChangedEventArgs : DisposablePooledObject
    {
        /// <summary>
        /// Callers dispose the result, as TriggerEvent does with a using block.
        /// </summary>
        public static CharacterMasterChangedEventArgs Get(Character character, Character prevMaster, Character newMaster)
        {
            CharacterMasterChangedEventArgs eventArgs = Get<CharacterMasterChangedEventArgs>(() => new CharacterMasterChangedEventArgs(), 128);
            eventArgs.Character = character;
            eventArgs.PrevMaster = prevMaster;
            eventArgs.NewMaster = newMaster;
            return eventArgs;
        }

        public Character Character { get; private set; }
        public Character PrevMaster { get; private set; }
        public Character NewMaster { get; private set; }

        private CharacterMasterChangedEventArgs()
        {

        }

        protected override void OnRelease()
        {
            Character = null;
            PrevMaster = null;
            NewMaster = null;
        }
    }
}
