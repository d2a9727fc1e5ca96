/*
 * Named float parameter with a settable current value and a read-only initial value.
 */
namespace Telmetra.StarDynasties.Engine.AI.CalculationTree
{
    public interface ICalculationParam
    {
        float Value { get; set; }
        float InitialValue { get; }
        string Name { get; }
    }
}
