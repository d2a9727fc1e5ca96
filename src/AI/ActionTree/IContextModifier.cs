/*
 * Single hook that changes a string-keyed context dictionary in place.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    interface IContextModifier
    {
        void ModifyContext(Dictionary<string, object> context);
    }
}
