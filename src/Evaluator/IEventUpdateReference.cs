/*
 * Lets a holder ask whether the referenced event update is still alive.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    internal interface IEventUpdateReference
    {
        bool IsAlive();
    }
}
