/*
 * Holds story variables, with typed and untyped lookup by name, a list of all variable names, and
 * reverse lookup from a value to its variable. It populates its variables from an event update or
 * a parameter dictionary and saves them into a SavedContext. The typed IVariable<T> adds a Get
 * that returns T.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
    interface IVariableContainer
    {
        List<IVariable<T>> GetVariables<T>();
        IVariable<T> GetVariable<T>(string name);

        List<IVariable> GetNonListVariablesUntyped();

        IVariable GetVariableUntyped(string name);
        List<string> GetAllVariableNames();

        void Populate(EventUpdate update);
        void Populate(Dictionary<string, object> parameterDictionary);

        IVariable<T> ReverseLookup<T>(T value) where T : class;

        void Save(SavedContext savedContext);

        void EnsureCanGet();
    }

    interface IVariable<T> : IVariable
    {
        T Get();
    }
}
