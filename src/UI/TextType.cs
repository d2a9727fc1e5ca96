/*
 * Names the text styles that AddLabel accepts, including revised and title variants.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
  public enum TextType
  {
    Small,
    Medium,
    MediumWide,
    MediumLarge,
    Large,
    LargeBold,
    IntroText,
    RevisedSmall,
    RevisedDefault,
    RevisedMedium,
    Title,
    SmallTitle,
    MediumTitle
  }
}
