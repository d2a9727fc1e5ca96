/*
 * A pooled variable that carries a name and a value directly, so a value can be placed in a
 * variable container without a matcher producing it. The static Get takes an instance from the
 * pool, or creates one through the lambda, and sets both properties. OnRelease clears the value
 * but keeps the name. IsList is false and NumItems is 0 or 1.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved
{
	internal class InjectedSavedContextValue<T> : DisposablePooledObject, IVariable<T> where T : class
	{
		#region Factory
		public static InjectedSavedContextValue<T> Get(string variableName, T variableValue)
		{
			var injected = Get(() => new InjectedSavedContextValue<T>());
			injected.VariableName = variableName;
			injected.VariableValue = variableValue;
			return injected;
		}
		#endregion

		#region Serialized Properties
		public T VariableValue { get; private set; }
		public string VariableName { get; private set; }
		#endregion

		public bool IsList { get { return false; } }
		/// <summary>
		/// 1 when a value is held, 0 when it is null.
		/// </summary>
		public int NumItems { get { return VariableValue == null ? 0 : 1; } }
		public bool HasValue { get { return VariableValue != null; } }

		private InjectedSavedContextValue()
		{
		}

		protected override void OnRelease()
		{
			VariableValue = null;
		}

		#region IVariable implementation
		public T Get()
		{
			return VariableValue;
		}

		public void Populate(EventUpdate update)
		{
			// The parameter is set even when the value is null.
			update.SetParameter(VariableName, VariableValue);
		}

		public void Populate(System.Collections.Generic.Dictionary<string, object> parameterDictionary)
		{
			parameterDictionary[VariableName] = VariableValue;
		}
		#endregion

		#region IDescribable implementation
		public string GetDescriptionScript()
		{
			return "{" + VariableName + "}";
		}

		public string GetExplanationScript()
		{
			// Without a value the explanation names the missing type, for example "Could not find
			// appropriate Character".
			if (VariableValue == null)
				return "Could not find appropriate " + typeof (T).Name;
			return "{" + VariableName + "}";
		}
		#endregion

		#region IVariable implementation
		public object GetUntyped()
		{
			return VariableValue;
		}

		/// <summary>
		/// No saved form is produced for this variable.
		/// </summary>
		public IVariable GetAsSavedResult()
		{
			return null;
		}
		#endregion
	}
}
