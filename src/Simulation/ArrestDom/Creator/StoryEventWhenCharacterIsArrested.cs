/*
 * A story event type about the arrested character whose behaviour comes entirely from its base
 * class.
 */
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator
{
    internal class StoryEventWhenCharacterIsArrested : StoryEventRelatedToCharacterBase
    {
    }
}
