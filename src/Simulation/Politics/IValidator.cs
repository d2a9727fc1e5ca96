/*
 * Checks a value and returns whether it is valid, writing any reason for invalidity into the given
 * LazyText.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics
{
    internal interface IValidator<in T>
    {
        bool IsValid(T t, LazyText invalidReason);
    }
}
