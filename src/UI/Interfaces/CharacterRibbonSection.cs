/*
 * Names the sections that a character ribbon can be configured with through ConfigureRibbon.
 */
namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public enum CharacterRibbonSection
  {
    NameBar,
    StatesBar,
    SkillsBar,
    TextBar
  }
}
