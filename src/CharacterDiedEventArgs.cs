/*
 * Pooled event arguments that carry the character who died.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine
{
    class CharacterDiedEventArgs : DisposablePooledObject
    {
        public static CharacterDiedEventArgs Get(
            Character character)
        {
            // Instances come from a pool through this factory instead of the protected
            // constructor.
            var args = Get<CharacterDiedEventArgs>(() => new CharacterDiedEventArgs(), 128);
            args.Character = character;
            return args;
        }

        public Character Character { get; private set; }

        protected CharacterDiedEventArgs()
        {
        }

        protected override void OnRelease()
        {
            base.OnRelease();
            // Clearing the reference on release keeps a pooled instance from holding a dead
            // character.
            Character = null;
        }
    }
}
