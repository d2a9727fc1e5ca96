/*
 * Describes one piece of text content: nested sub-text, plain text, an image and an associated
 * context object.
 */
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Text
{
  public interface ITextElement
  {
    LazyText SubText { get; }
    string Text { get; }
    IImage Image { get; }
    object ContextObject { get; }
  }
}
