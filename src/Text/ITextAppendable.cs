/*
 * Lets an object append itself to a LazyText, given a TextContext.
 */
namespace Telmetra.StarDynasties.Engine.Text
{
  public interface ITextAppendable
  {
    void AppendTo(LazyText text, TextContext context);
  }
}
