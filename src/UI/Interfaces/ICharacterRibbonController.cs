/*
 * Controls a character ribbon built from chosen sections, filled from a character, a contrast
 * character and a world time, or from text.
 */
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public interface ICharacterRibbonController : IControlController
  {
    /// <summary>
    /// Because of params, sections can be listed inline, for example
    /// ConfigureRibbon(CharacterRibbonSection.NameBar, CharacterRibbonSection.SkillsBar).
    /// </summary>
    void ConfigureRibbon(params CharacterRibbonSection[] sections);
    void SetCharacter(CharacterView character, CharacterView contrastCharacter, WorldTime atTime);
    void SetText(LazyText text);
  }
}
