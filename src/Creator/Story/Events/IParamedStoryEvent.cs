/*
 * Declares story events that run with one, two or three typed arguments, each offering a normal Do
 * and a DoDebug taking the same arguments.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Events
{
    /// <summary>
    /// The in modifier makes each parameter contravariant, so an event that accepts a base type can
    /// stand in where a derived argument is passed.
    /// </summary>
    internal interface IParamedStoryEvent<in T>
    {
        [NotNull]
        void Do(T param);
        void DoDebug(T param);
    }

    internal interface IParamedStoryEvent<in T, in U>
    {
        void Do(T param0, U param1);
        void DoDebug(T param0, U param1);
    }

    internal interface IParamedStoryEvent<in T, in U, in V>
    {
        void Do(T param0, U param1, V param2);
        void DoDebug(T param0, U param1, V param2);
    }
}
