/*
 * Adds social status events for a given actor into a caller-supplied list.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    interface ISocialStatusEventGenerator
    {
        void GetSocialStatusEvents(Character actor, List<SocialStatusEvent> eventList);
    }
}
