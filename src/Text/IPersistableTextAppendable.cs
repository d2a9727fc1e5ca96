/*
 * Combines ITextAppendable with IPersistable, so the Serializer can write such text.
 */
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Text
{
  public interface IPersistableTextAppendable : ITextAppendable, IPersistable
  {
  }
}
