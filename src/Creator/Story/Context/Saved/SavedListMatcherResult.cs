/*
 * A pooled snapshot of a list-valued variable. Get copies the source's name and its current items,
 * so later changes to the source list do not change the snapshot. The name and the items are
 * persisted. Each Populate call wraps the items in a new PersistableList for the update or
 * dictionary. HasValue is false when the snapshot is empty.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved
{
	using System.Collections.Generic;

	internal class SavedListMatcherResult<T> : DisposablePooledObject, IVariable<IList<T>>, IPersistable
	{

		#region Factory
		public static SavedListMatcherResult<T> Get(IVariable<IList<T>> variableReference)
		{
			var result = Get(() => new SavedListMatcherResult<T>());
			result.VariableName = variableReference.VariableName;
			// The items are copied now. A pooled instance is reused with the empty list left by
			// OnRelease.
			result.MatchedElementList.AddRange(variableReference.Get());
			return result;
		}
		#endregion

		#region Serialized Properties
		[PersistableProperty]
		public string VariableName { get; private set; }
		#endregion

		#region Overrides of IVariable
		/// <summary>
		/// If this is empty, then HasValue = false
		/// </summary>
		public bool HasValue { get { return MatchedElementList.Count > 0; } }
		public bool IsList { get { return true; } }
		public int NumItems { get { return MatchedElementList.Count; } }
		#endregion

		private XList<T> MatchedElementList = new XList<T>();

		[PersistableProperty]
		private IEnumerable<object> MatchedElementListPersistence
		{
			get { return MatchedElementList.Cast<object>(); }
			// Loading replaces the list with a new one built by casting each stored object to T.
			set { MatchedElementList = new XList<T>(value.Cast<T>()); }
		}

		protected SavedListMatcherResult()
		{
		}

		#region Overrides of DisposablePooledObject
		protected override void OnRelease()
		{
			MatchedElementList.Clear();
		}
		#endregion

		#region Overrides of IVariable
		public IList<T> Get()
		{
			// A read-only view of the snapshot, so callers cannot alter the stored items through
			// it.
			return MatchedElementList.AsReadOnlyReuse();
		}

		public void Populate(EventUpdate update)
		{
			// A new PersistableList is built from the items on every call.
			update.SetParameter(VariableName, new PersistableList<T>(MatchedElementList));
		}

		public void Populate(System.Collections.Generic.Dictionary<string, object> parameterDictionary)
		{
			parameterDictionary[VariableName] = new PersistableList<T>(MatchedElementList);
		}
		#endregion

		#region IDescribable implementation
		public string GetDescriptionScript()
		{
			// For a variable named "allies" this yields "{listAsSentence(allies)}".
			return "{listAsSentence(" + VariableName + ")}";
		}

		public string GetExplanationScript()
		{
			return null;
		}
		#endregion

		#region Interface IVariable implementation
		public object GetUntyped()
		{
			return Get();
		}

		public IVariable GetAsSavedResult() { return null; }
		#endregion
	}
}
