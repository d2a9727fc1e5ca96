/*
 * Generic story node that derives a list of T, can be reset, and gives a description script.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements
{
    [FilterSuffixInReadableNames("Derivation")]
    interface IDerivation<T> : IStoryNode
    {
        void Reset();

        IList<T> Derive();

        string GetDescriptionScript();
    }
}
