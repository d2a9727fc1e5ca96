/*
 * Persistable object that is initialized with a Game.
 */
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine
{
    interface IInitializable : IPersistable
    {
        void Initialize(Game game);
    }
}
