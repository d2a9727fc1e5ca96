/*
 * Applies its rule to a moral act when relevant, reading the named parameter dictionary.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    internal interface IMoralRuleFactory
    {
        void ApplyIfRelevant(MoralAct act, Dictionary<string, object> parameterDictionary);
    }
}
