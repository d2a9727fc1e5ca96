/*
 * Defines a suggestion for the player as an icon text element plus a sequence of suggested info
 * views.
 */
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Suggestions
{
  public interface IPlayerSuggestion
  {
    ITextElement Icon { get; }
    IEnumerable<SuggestedInfoView> SuggestedInfos { get; }
  }
}
