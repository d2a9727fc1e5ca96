/*
 * Holds at most one derivation as its dynamic child and forwards Derive, Reset and the description
 * to it. With no child, or a child that is not an IDerivation<T>, the picker is invalid. In that
 * case it returns an empty collection and an empty description, and Reset does nothing.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements
{
	internal class DerivationPicker<T> : StoryLimitedCollectionNode<IDerivation<T>>
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (DerivationPicker<T>));

		/// <summary>
		/// Null when there is no child or when child 0 does not implement IDerivation&lt;T&gt;.
		/// </summary>
		private IDerivation<T> Derivation { get { return NumChildren == 0 ? null : GetDynamicChild(0) as IDerivation<T>; } }
		public override bool IsValid { get { return Derivation != null; } }
		
		public DerivationPicker() : base("Source", null, 1)
		{
			MaxChildren = 1;
			Serialization.Mode = SerializationMode.AppendToParent;
			Serialization.DynamicChildName = "Derivation";
		}

		public IList<T> Derive()
		{
			// An empty collection rather than null, so callers can iterate without a null check.
			if (Derivation == null) return XList<T>.EmptyCollection;
			return Derivation.Derive();
		}

		public void Reset()
		{
			Derivation?.Reset();
		}

		public string GetDescriptionScript()
		{
			// An empty string when there is no derivation; otherwise whatever the derivation
			// returns, which for some derivations is null.
			return Derivation == null ? string.Empty : Derivation.GetDescriptionScript();
		}
	}
}
