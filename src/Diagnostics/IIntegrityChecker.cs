/*
 * Implementers write the findings of an integrity check into the non-null report passed in.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    public interface IIntegrityChecker
    {
        void IntegrityCheck([NotNull] IntegrityReport report);
    }
}
