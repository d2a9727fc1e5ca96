/*
 * A no-argument OnRetrieved callback for objects that need a step after retrieval.
 */
namespace Telmetra.StarDynasties.Engine.Persistence
{
    public interface IRetrievedHandler
    {
        void OnRetrieved();
    }
}
