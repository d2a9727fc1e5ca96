/*
 * A moral act factory whose GetMoralActs always yields an empty sequence, so the inherited helpers
 * always pass MoralityDom an empty set of acts.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    internal class NonMoralActFactory : MoralActFactory
    {
        public NonMoralActFactory(Game game)
            : base(game) { }

        public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary)
        {
            return Enumerable.Empty<MoralAct>();
        }
    }
}
