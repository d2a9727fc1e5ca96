/*
 * A story events list that can be reloaded through one Reload call.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents
{
    internal interface IStoryEventsList
    {
        void Reload();
    }
}
