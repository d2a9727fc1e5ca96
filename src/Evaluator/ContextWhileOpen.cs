/*
 * Three values for how context is treated while open; Normal is first and so the zero default.
 */
namespace Telmetra.StarDynasties.Engine.Evaluator
{
    internal enum ContextWhileOpen
    {
        Normal,
        DoesntProvideContext,
        ModifiesOnClose
    }
}
