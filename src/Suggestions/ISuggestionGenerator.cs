/*
 * Declares an internal producer of player suggestions, returned as an enumerable sequence.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Suggestions
{
  interface ISuggestionGenerator
  {
    IEnumerable<IPlayerSuggestion> GetSuggestions();
  }
}
