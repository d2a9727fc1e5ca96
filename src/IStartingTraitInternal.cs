/*
 * Starting trait that can be applied to a Game.
 */
namespace Telmetra.StarDynasties.Engine
{
    interface IStartingTraitInternal : IStartingTrait
    {
        void Apply(Game game);
    }
}
