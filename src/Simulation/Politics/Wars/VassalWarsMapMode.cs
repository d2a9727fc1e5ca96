/*
 * A default map mode built with its three flags all true and ordered after DefaultMapMode.
 */
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars
{
    [After(typeof(DefaultMapMode))]
    class VassalWarsMapMode : DefaultMapMode
    {
        public VassalWarsMapMode(Game game) : base(game, true, true, true)
        {}
    }
}
