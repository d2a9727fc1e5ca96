/*
 * A pooled container of variables keyed by name, used as the context when stored story data is
 * run. Add replaces an entry with the same name in place; otherwise it appends. Every lookup is a
 * linear scan in insertion order. Only IPersistable entries are written out, and loading replaces
 * the whole list. Releasing the context disposes every variable it holds.
 */
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved
{
	using System.Collections.Generic;
	using log4net;

	internal class SavedContext : DisposablePooledObject, IVariableContainer, IPersistable
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (SavedContext));
		/// <summary>
		/// Constant false, so the trace blocks never log unless this is changed and debug logging
		/// is also enabled.
		/// </summary>
		private static readonly bool IsTraceDebugEnabled = false;

		public static SavedContext Get()
		{
			return Get(() => new SavedContext());
		}
		
		private List<IVariable> SavedVariableList = new List<IVariable>();

		[PersistableProperty]
		private IEnumerable<object> SavedVariableListPersistence
		{
			// Variables that are not IPersistable are left out of what is persisted.
			get { return SavedVariableList.Where(v => v is IPersistable).Cast<object>(); }
			// Loading replaces the list. Enumerable.Cast throws InvalidCastException if any loaded
			// object is not an IVariable.
			set { SavedVariableList = value.Cast<IVariable>().ToList(); }
		}

		private SavedContext()
		{
		}

		protected override void OnRelease()
		{
			Log.Debug("Being released");
			// The context disposes the variables it holds when released, so variables passed to
			// Add become owned by it.
			MemoryHelper.DisposeContentsAndClear(SavedVariableList);
		}

		public void Add(IVariable variable)
		{
			if (variable != null)
			{
				if (IsTraceDebugEnabled && Log.IsDebugEnabled)
				{
					Log.Debug("Added variable '" + variable.VariableName + "' with contents '" + variable.GetUntyped()
					+ "', num variables = " + (SavedVariableList.Count + 1) );
				}
				// A same-name variable is replaced at its existing position. Example: adding
				// "hero" twice leaves one "hero" entry, in its first slot, holding the second
				// variable.
				for (int i = 0; i < SavedVariableList.Count; i++)
					if (SavedVariableList[i].VariableName == variable.VariableName)
					{
						SavedVariableList[i] = variable;
						return;
					}
				SavedVariableList.Add(variable);
			}
		}

		#region IVariableContainer interface
		/// <summary>
		/// A new list is built on each call; only variables implementing IVariable&lt;T&gt; are
		/// included.
		/// </summary>
		public List<IVariable<T>> GetVariables<T>()
		{
			var list = new List<IVariable<T>>();

			for (int i = 0; i < SavedVariableList.Count; i++)
				if (SavedVariableList[i] is IVariable<T>)
					list.Add((IVariable<T>)SavedVariableList[i]);

			return list;
		}

		/// <summary>
		/// A variable with the right name but another type is skipped; the first entry matching
		/// both is returned.
		/// </summary>
		public IVariable<T> GetVariable<T>(string name)
		{
			for (int i = 0; i < SavedVariableList.Count; i++)
				if (SavedVariableList[i] is IVariable<T> && SavedVariableList[i].VariableName == name)
					return SavedVariableList[i] as IVariable<T>;

			return null;
		}

		public List<IVariable> GetNonListVariablesUntyped()
		{
			// The live internal list itself is returned, not a copy.
			return SavedVariableList;
		}

		public IVariable GetVariableUntyped(string name)
		{
			if (IsTraceDebugEnabled && Log.IsDebugEnabled)
			{
				Log.Debug("Fetching untyped variable with name '" + name + "'");
			}
			for (int i = 0; i < SavedVariableList.Count; i++)
			{
				var v = SavedVariableList[i];
				if (IsTraceDebugEnabled && Log.IsDebugEnabled)
				{
					Log.Debug("Testing variable " + i + " {" + (v == null ? "NULL" : v.VariableName) + "} with " +
					          "contents {" + (v == null ? "NULL" : (v.GetUntyped()?.ToString())) + "}");
				}
				// Null entries are skipped; the first name match wins.
				if (v != null && v.VariableName == name)
					return v;
			}

			return null;
		}

		public List<string> GetAllVariableNames()
		{
			var list = new List<string>();
			for (int i = 0; i < SavedVariableList.Count; i++)
			{
				var v = SavedVariableList[i];
				if (v != null)
					list.Add(v.VariableName);
			}
			return list;
		}

		#region Populate
		public void Populate(EventUpdate update)
		{
			for (int i = 0; i < SavedVariableList.Count; i++)
			{
				SavedVariableList[i].Populate(update);
			}
		}

		public void Populate(System.Collections.Generic.Dictionary<string, object> parameterDictionary)
		{
			for (int i = 0; i < SavedVariableList.Count; i++)
			{
				SavedVariableList[i].Populate(parameterDictionary);
			}
		}
		#endregion
		#endregion

		#region Other Interfaces
		/// <summary>
		/// Compares by reference, not Equals, and returns the first typed variable whose value is
		/// that exact object; null input returns null.
		/// </summary>
		public IVariable<T> ReverseLookup<T>(T value) where T : class
		{
			if (value != null)
			{
				for (int i = 0; i < SavedVariableList.Count; i++)
				{
					var castValue = SavedVariableList[i] as IVariable<T>;
					if (castValue != null && ReferenceEquals(castValue.Get(), value))
					{
						return castValue;
					}
				}
			}
			return null;
		}

		public void Save(SavedContext savedContext)
		{
		}

		public void EnsureCanGet()
		{
		}
		#endregion
	}
}
