/*
 * Untyped story variable that reports its name, whether it is a list, its item count and whether
 * it has a value. It fills itself from an event update or a parameter dictionary and can return a
 * saved-result form of itself.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
    interface IVariable
    {
        string VariableName { get; }
        bool IsList { get; }
        int NumItems { get; }
        bool HasValue { get; }

        void Populate(EventUpdate update);
        void Populate(System.Collections.Generic.Dictionary<string, object> parameterDictionary);
        string GetDescriptionScript();
        string GetExplanationScript();

        object GetUntyped();

        IVariable GetAsSavedResult();
    }
}
