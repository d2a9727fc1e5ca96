/*
 * Text whose generation is deferred and can run synchronously or asynchronously, then be read from
 * GeneratedText.
 */
namespace Telmetra.StarDynasties.Engine.Text
{
    public interface IDelayedText
    {
        LazyText GeneratedText { get; }
        void GenerateAsync();
        void Generate();
    }
}
