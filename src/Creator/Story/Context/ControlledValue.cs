/*
 * Holds a value that other code sets directly, instead of one found by matching, and exposes it
 * through IVariable<T> under a fixed name. It counts as a single item: one when the value is set,
 * zero when it is null. On request it snapshots itself into a pooled saved result.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
	class ControlledValue<T> : IVariable<T>
		where T : class
	{
		public T VariableValue { get; set; }
		public string VariableName { get; private set; }

		public bool IsList
		{
			get { return false; }
		}

		public int NumItems
		{
			get { return VariableValue != null ? 1 : 0; }
		}


		public bool HasValue
		{
			get { return VariableValue != null; }
		}

		public ControlledValue(string variableName)
		{
			VariableName = variableName;
		}

		public T Get()
		{
			return VariableValue;
		}

		public void Populate(EventUpdate update)
		{
			update.SetParameter(VariableName, VariableValue);
		}

		public void Populate(System.Collections.Generic.Dictionary<string, object> parameterDictionary)
		{
			parameterDictionary[VariableName] = VariableValue;
		}

		public string GetDescriptionScript()
		{
			return "{" + VariableName + "}";
		}

		public string GetExplanationScript()
		{
			// With T as String, a null value explains itself as "Could not find appropriate
			// String".
			if (VariableValue == null)
			{
				return "Could not find appropriate " + typeof(T).Name;
			}
			return "{" + VariableName + "}";
		}

		public object GetUntyped()
		{
			return VariableValue;
		}

		public IVariable GetAsSavedResult()
		{
			return SavedMatcherResult<T>.Get(this);
		}
	}
}
