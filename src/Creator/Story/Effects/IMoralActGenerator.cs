/*
 * Adds moral act outcomes for a given actor into a caller-supplied list.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    interface IMoralActGenerator
    {
        void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList);
    }
}
