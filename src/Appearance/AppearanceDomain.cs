/*
 * An empty Domain subclass; it adds no members of its own.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Appearance {
    class AppearanceDomain : Domain {
    }
}
