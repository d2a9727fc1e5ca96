/*
 * Five abstraction modes for a story; Replace is first and so the default value.
 */
namespace Telmetra.StarDynasties.Engine.Evaluator
{
    internal enum StoryAbstraction
    {
        Replace,
        TightDependent,
        TightIndependent,
        LeakyDependent,
        LeakyIndependent
    }
}
