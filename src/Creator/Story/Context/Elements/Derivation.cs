/*
 * Works like ComplexDerivation, but the class is itself the ListLink, so the source selection is
 * inherited rather than held as a fixed child. Derive clears its lists and fills the source list
 * through the inherited Get. It hands each item to the subclass, which adds results through
 * AddDerived; nulls and duplicates are dropped.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements
{
	internal abstract class Derivation<TOutputType, TSourceType> : ListLink<TSourceType>, IDerivation<TOutputType> where TSourceType : class
	{
		private XList<TSourceType> SourceList = new XList<TSourceType>();
		private XList<TOutputType> _DerivedList = new XList<TOutputType>();
		
		/// <summary>
		/// The base name is null; the readable name derived from the concrete type is then set
		/// instead.
		/// </summary>
		public Derivation() : base(null)
		{
			Name = CreatorHelper.GetReadableName(GetType(), "Derivation");
		}

		public IList<TOutputType> Derive()
		{
			_DerivedList.Clear();

			SourceList.Clear();
			
			// The inherited link writes its current values into SourceList.
			Get(SourceList);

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
		/// Replaces the link's own description: null when there is no explicit text, otherwise the
		/// subclass prefix followed by that text.
		/// </summary>
		public override string GetDescriptionScript()
		{
			string desc = GetExplicitDescriptionScript();
			if (string.IsNullOrEmpty(desc))
				return null;
			else
				return GetLogicalMultiplesScriptPrefix() + desc;
		}

		protected abstract string GetLogicalMultiplesScriptPrefix();

		/// <summary>
		/// Nulls and entries already present are ignored, so the derived list holds distinct
		/// values.
		/// </summary>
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
