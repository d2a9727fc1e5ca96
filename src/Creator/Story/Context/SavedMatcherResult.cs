/*
 * A pooled snapshot of a variable's name and of its value at the moment of capture, stored through
 * persistence attributes so that a context can be saved and later read back. It counts as a single
 * non-list item and publishes the captured value the way a live variable does.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
	class SavedMatcherResult<T> : DisposablePooledObject, IVariable<T>, IPersistable
		where T : class
	{
		[PersistableField]
		private T MatchedElement;

		public static SavedMatcherResult<T> Get(IVariable<T> variableReference)
		{
			// Reuses a pooled instance or builds one through the factory, then overwrites both
			// fields, so no state from an earlier use survives.
			SavedMatcherResult<T> savedMatcherResult = Get(() => { return new SavedMatcherResult<T>(); }, 128);

			savedMatcherResult.VariableName = variableReference.VariableName;
			savedMatcherResult.MatchedElement = variableReference.Get();

			return savedMatcherResult;
		}

		[PersistableProperty]
		public string VariableName { get; private set; }

		public bool HasValue
		{
			get { return MatchedElement != null; }
		}

		public bool IsList
		{
			get { return false; }
		}

		public int NumItems
		{
			get { return MatchedElement != null ? 1 : 0; }
		}

		protected SavedMatcherResult()
		{
		}

		protected override void OnRelease()
		{
			// Drops the element reference while pooled; the name stays until the next Get
			// overwrites it.
			MatchedElement = null;
		}

		public void Populate(EventUpdate update) 
		{
			update.SetParameter(VariableName, Get());
		}

		public void Populate(System.Collections.Generic.Dictionary<string, object> parameterDictionary)
		{
			parameterDictionary[VariableName] = Get();
		}

		public string GetDescriptionScript()
		{
			return "{" + VariableName + "}";
		}

		public string GetExplanationScript()
		{
			return null;
		}

		public object GetUntyped()
		{
			return MatchedElement;
		}

		public T Get()
		{
			return MatchedElement;
		}

		public IVariable GetAsSavedResult()
		{
			// Should never need to persist these.
			return null;
		}
	}
}
