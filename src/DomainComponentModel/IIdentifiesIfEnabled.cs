/*
 * Exposes one IsEnabled flag, marked PublicAPI so the analyzer treats it as intended public
 * surface.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    public interface IIdentifiesIfEnabled
    {
        [PublicAPI] bool IsEnabled { get; }
    }
}
