/*
 * Declares an empty EventStep class with no members or behaviour.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Events
{
    class EventStep
    {
    }
}
