/*
 * Adds a float selection weight to each parameterised story event, computed from the same
 * arguments later passed to Do or DoDebug.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Events
{
    internal interface IWeightedStoryEvent<in T> : IParamedStoryEvent<T>
    {
        float GetSelectionWeight(T param);
    }

    internal interface IWeightedStoryEvent<in T, in U> : IParamedStoryEvent<T, U>
    {
        float GetSelectionWeight(T param0, U param1);
    }

    internal interface IWeightedStoryEvent<in T, in U, in V> : IParamedStoryEvent<T, U, V>
    {
        float GetSelectionWeight(T param0, U param1, V param2);
    }
}
