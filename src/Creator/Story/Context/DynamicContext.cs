/*
 * Layers extra variables over an existing container. Lookups by name or by value try the added
 * variables first and then fall back to the base, while listing queries append the added variables
 * after the base results. Populate and Save cover both sets. The constructor requires a base so
 * that every call can delegate to it without a null check.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
	/// <summary>
	/// Helper implementation of IVariableContainer that purely stores additionally variable references
	/// and delegates all reads to the attached context and all writes to the additional list.
	/// 
	/// This can be used to re-label all variables in a context without changing their structure.
	/// </summary>
	class DynamicContext : IVariableContainer
	{
		private IVariableContainer BaseContext;

		/// <summary>
		/// Filled only by AddVariable, which drops nulls; when two added variables share a name,
		/// the one added first wins a lookup.
		/// </summary>
		private List<IVariable> AdditionalVariableList = new List<IVariable>();

		public DynamicContext(IVariableContainer baseContext)
		{
			if (baseContext == null)
			{
				throw new ArgumentNullException();
			}
			BaseContext = baseContext;
		}

		public void AddVariable(IVariable variable)
		{
			if (variable != null)
			{
				AdditionalVariableList.Add(variable);
			}
		}

		public List<IVariable<T>> GetVariables<T>()
		{
			// The added variables are appended to the list the base returns, so base variables
			// come first in the result.
			List<IVariable<T>> variableList = BaseContext.GetVariables<T>();
			for (int i = 0; i < AdditionalVariableList.Count; i++)
			{
				IVariable<T> variable = AdditionalVariableList[i] as IVariable<T>;
				if (variable != null)
				{
					variableList.Add(variable);
				}
			}
			return variableList;
		}

		public IVariable<T> GetVariable<T>(string name)
		{
			// An added variable with the same name as a base variable shadows it here, although
			// both still appear in GetVariables and GetAllVariableNames.
			for (int i = 0; i < AdditionalVariableList.Count; i++)
			{
				IVariable<T> variable = AdditionalVariableList[i] as IVariable<T>;
				if (variable != null && variable.VariableName == name)
				{
					return variable;
				}
			}
			return BaseContext.GetVariable<T>(name);
		}

		public List<IVariable> GetNonListVariablesUntyped()
		{
			List<IVariable> variableList = BaseContext.GetNonListVariablesUntyped();
			for (int i = 0; i < AdditionalVariableList.Count; i++)
			{
				if (!AdditionalVariableList[i].IsList)
				{
					variableList.Add(AdditionalVariableList[i]);
				}
			}
			return variableList;
		}

		public IVariable GetVariableUntyped(string name)
		{
			for (int i = 0; i < AdditionalVariableList.Count; i++)
			{
				IVariable variable = AdditionalVariableList[i];
				if (variable != null && variable.VariableName == name)
				{
					return variable;
				}
			}
			return BaseContext.GetVariableUntyped(name);
		}

		public List<string> GetAllVariableNames()
		{
			List<string> variableList = BaseContext.GetAllVariableNames();
			for (int i = 0; i < AdditionalVariableList.Count; i++)
			{
				variableList.Add(AdditionalVariableList[i].VariableName);
			}
			return variableList;
		}

		public void Populate(EventUpdate update)
		{
			for (int i = 0; i < AdditionalVariableList.Count; i++)
			{
				AdditionalVariableList[i].Populate(update);
			}

			BaseContext.Populate(update);
		}

		public void Populate(Dictionary<string, object> parameterDictionary)
		{
			for (int i = 0; i < AdditionalVariableList.Count; i++)
			{
				AdditionalVariableList[i].Populate(parameterDictionary);
			}

			// The base writes after the added variables, so a name present in both ends up holding
			// the base value, because the dictionary indexer overwrites.
			BaseContext.Populate(parameterDictionary);
		}

		public IVariable<T> ReverseLookup<T>(T value) where T : class
		{
			if (value != null)
			{
				for (int i = 0; i < AdditionalVariableList.Count; i++)
				{
					IVariable<T> variable = AdditionalVariableList[i] as IVariable<T>;
					// Compares by reference, since T is a class type, so an equal but distinct
					// object is not found.
					if (variable != null && variable.Get() == value)
					{
						return variable;
					}
				}
				return BaseContext.ReverseLookup(value);
			}
			return null;
		}

		public void Save(SavedContext savedContext)
		{
			// Base entries are saved before the added ones.
			BaseContext.Save(savedContext);
			for (int i = 0; i < AdditionalVariableList.Count; i++)
			{
				savedContext.Add(AdditionalVariableList[i].GetAsSavedResult());
			}
		}

		public void EnsureCanGet()
		{
		}
	}
}
