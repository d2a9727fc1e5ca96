/*
 * Starting trait that, when applied, adds a 0.02 rebellion-risk event with zero decay to the
 * player house's home system, if that system has a rebellion component.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion
{
    class RebelliousStartingTrait : StartingTrait
    {
        public RebelliousStartingTrait() : base("Politics.RebelliousStartingTrait", -1)
        {
        }

        public override void Apply(Game game)
        {
            var rebellion = game.PlayerHouse.HomeSystem.Get<SystemRebellionComponent>();
            if (rebellion != null)
            {
                rebellion.AddEvent("Politics.RebelliousStartingTrait.Event", 0.02f, 0);
            }
        }
    }
}
