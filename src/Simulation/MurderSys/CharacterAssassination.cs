/*
 * Character component that exposes, for debugging, the priming actions of the assassination story
 * events for the character it is attached to. The events themselves live in MurderDom's
 * AssassinationLogic; this component only supplies the character.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Simulation.MurderSys;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys
{
    [AttachOnEnable(typeof(Character), false)]
    [DetachOnDisable(true)]
    internal class CharacterAssassination : CharacterComponent, IStoryEventFactory
    {
        /// <summary>
        /// Explicit interface implementation, so it is reachable only through IStoryEventFactory.
        /// </summary>
        IEnumerable<DebugAction> IStoryEventFactory.GetDebugActions()
        {
            return Game.Domains.Get<MurderDom>().AssassinationLogic.StoryEventsAsCharacterIsAssassinated.GetPrimingActions(Character);
        }
    }
}
