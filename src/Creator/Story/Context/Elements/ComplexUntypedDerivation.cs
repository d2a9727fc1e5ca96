/*
 * Same pattern as the list-based derivations, except the source is a single untyped object taken
 * from an UntypedLink. Derive clears the output list and passes that object once to the subclass's
 * Derive. The subclass reports outputs through AddDerived, which drops nulls and duplicates.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements
{
	internal abstract class ComplexUntypedDerivation<TOutputType> : StoryParentNode,
		IDerivation<TOutputType>
	{
		private XList<TOutputType> _DerivedList = new XList<TOutputType>();

		private UntypedLink UntypedLink;

		public ComplexUntypedDerivation() : base(null)
		{
			Name = CreatorHelper.GetReadableName(GetType(), "Derivation");
			// The link is named "Object" and created with canBeEmpty false, so it is valid only
			// when a variable is selected.
			AddFixedChild(UntypedLink = new UntypedLink("Object", false));
		}

		public IList<TOutputType> Derive()
		{
			_DerivedList.Clear();

			object sourceObject = UntypedLink.Get();
			// This is called even when the link has no variable, in which case UntypedLink.Get
			// returns null, so subclasses must accept a null object.
			Derive(sourceObject);
				
			return _DerivedList.AsReadOnlyReuse();
		}

		public void Reset()
		{
			_DerivedList.Clear();
		}
		
		protected abstract void Derive(object obj);

		public virtual string GetDescriptionScript()
		{
			// No description is offered for this kind of derivation.
			return null;
		}
		
		protected void AddDerived(TOutputType derivedObj)
		{
			if (derivedObj != null && !_DerivedList.Contains(derivedObj))
				_DerivedList.Add(derivedObj);
		}

		protected void AddDerived(IList<TOutputType> derivedObjList)
		{
			if (derivedObjList != null)
				for (int i = 0; i < derivedObjList.Count; i++)
					AddDerived(derivedObjList[i]);
		}

		protected void AddDerived(IEnumerable<TOutputType> derivedObjs)
		{
			if (derivedObjs != null)
				foreach (var obj in derivedObjs)
					AddDerived(obj);
		}
	}
}
