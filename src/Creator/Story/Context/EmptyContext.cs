/*
 * Null-object variable container. Every lookup returns null, every list query returns a new empty
 * list, and populate, save and EnsureCanGet do nothing, so a ConfigBundle can supply a Context
 * without holding variables.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
    /// <summary>
    /// Does nothing. Helps with config bundle that has no context.
    /// </summary>
    internal class EmptyContext : IVariableContainer
    {
        public List<IVariable<T>> GetVariables<T>()
        {
            // A fresh list is made on each call, so a caller that adds to it does not change what
            // later calls return.
            return new List<IVariable<T>>();
        }

        public IVariable<T> GetVariable<T>(string name)
        {
            // Any name gives null, so callers must handle a missing variable.
            return null;
        }

        public List<IVariable> GetNonListVariablesUntyped()
        {
            return new List<IVariable>();
        }

        public IVariable GetVariableUntyped(string name)
        {
            return null;
        }

        public List<string> GetAllVariableNames()
        {
            return new List<string>();
        }

        public void Populate(EventUpdate update)
        {       
        }

        public void Populate(Dictionary<string, object> parameterDictionary)
        {
        }

        public IVariable<T> ReverseLookup<T>(T value) where T : class
        {
            return null;
        }

        public void Save(SavedContext savedContext)
        {      
        }

        public void EnsureCanGet()
        {       
        }
    }
}
