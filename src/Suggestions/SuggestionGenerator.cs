/*
 * A domain that gathers suggestions from registered generators and exposes icon colours for the
 * info, warning and urgent levels. Each generator is kept at most once, in the order it was added,
 * and GetSuggestions chains their results in that order.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Suggestions
{
	internal class SuggestionGenerator : Domain
	{
		public static readonly RGBColor IconInfo = ColorLibrary.Positive;
		public static readonly RGBColor IconWarning = ColorLibrary.NeutralValue;
		public static readonly RGBColor IconUrgent = ColorLibrary.Negative;

		private readonly List<ISuggestionGenerator> GeneratorList = new List<ISuggestionGenerator>();

		public void Add(ISuggestionGenerator generator)
		{
			if (!GeneratorList.Contains(generator))
			{
				GeneratorList.Add(generator);
			}
		}

		public void Remove(ISuggestionGenerator generator)
		{
			GeneratorList.Remove(generator);
		}

		/// <summary>
		/// Runs lazily, so generators are queried only as the caller enumerates. Adding or removing
		/// a generator during enumeration makes the List enumerator throw
		/// InvalidOperationException.
		/// </summary>
		public IEnumerable<IPlayerSuggestion> GetSuggestions()
		{
			foreach (var generator in GeneratorList)
			{
				foreach (var suggestion in generator.GetSuggestions())
				{
					yield return suggestion;
				}
			}
		}
	}
}
