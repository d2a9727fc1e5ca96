/*
 * Builds a list of outputs without duplicates from the items of a list-valued source link. Derive
 * clears both working lists and fills the source list from the link. It then calls the abstract
 * per-item Derive for each item, which reports results through AddDerived. The result is built
 * from the internal output list, which the next Derive or Reset clears.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements
{
	internal abstract class ComplexDerivation<TOutputType, TSourceType> : StoryParentNode, IDerivation<TOutputType>
		where TSourceType : class
	{
		private XList<TSourceType> SourceList = new XList<TSourceType>();
		private XList<TOutputType> _DerivedList = new XList<TOutputType>();

		private ListLink<TSourceType> Link;
		
		public ComplexDerivation() : base(null)
		{
			Name = CreatorHelper.GetReadableName(GetType(), "Derivation");
			// The link is a fixed child named after the source type, for example "Character" when
			// TSourceType is Character.
			AddFixedChild(Link = new ListLink<TSourceType>(typeof (TSourceType).Name));
		}

		public IList<TOutputType> Derive()
		{
			// Both lists are cleared so that items from the previous call cannot leak into this
			// result.
			_DerivedList.Clear();

			SourceList.Clear();
			
			Link.Get(SourceList);

			for (int i = 0; i < SourceList.Count; i++)
			{
				Derive(SourceList[i]);
			}

			return _DerivedList.AsReadOnlyReuse();
		}

		public void Reset()
		{
			_DerivedList.Clear();
			SourceList.Clear();
		}
		
		protected abstract void Derive(TSourceType obj);

		/// <summary>
		/// Returns null when the link has no explicit description. Otherwise the subclass prefix is
		/// put before it.
		/// </summary>
		public virtual string GetDescriptionScript()
		{
			string desc = Link.GetExplicitDescriptionScript();
			if (string.IsNullOrEmpty(desc))
				return null;
			else
				return GetLogicalMultiplesScriptPrefix() + desc;
		}

		protected abstract string GetLogicalMultiplesScriptPrefix();

		/// <summary>
		/// Skips null and anything the output list already contains, so each output appears once
		/// however many source items produce it.
		/// </summary>
		protected void AddDerived(TOutputType derivedObj)
		{
			if (derivedObj != null && !_DerivedList.Contains(derivedObj))
				_DerivedList.Add(derivedObj);
		}

		/// <summary>
		/// Each element goes through the single-item overload, so the null and duplicate rules
		/// still apply; a null list adds nothing.
		/// </summary>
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
