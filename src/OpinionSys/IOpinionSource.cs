/*
 * A persistable source of opinion with a category, an initial intensity, a list of modifier
 * impacts, and a description that a flag can force visible.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.OpinionSys
{
    internal interface IOpinionSource : IPersistable
    {
        [PublicAPI]
        OpinionCategory Category { get; }
        float InitialIntensity { get; }

        IList<ModifierImpact> ModifierImpactList { get; }

        [Pure]
        LazyText GetDescription(bool forceVisibility);
    }
}
