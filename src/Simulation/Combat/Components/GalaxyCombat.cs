/*
 * Adds two internal debug actions to the galaxy. They raise or lower
 * CombatBuildupController.MaxDefenderActionsAfterLaunch by one.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Components
{
    [AttachOnCreate(typeof(Galaxy), false)]
    class GalaxyCombat : GalaxyComponent, IDebugActionFactory
    {
        IEnumerable<DebugAction> IDebugActionFactory.GetDebugActions()
        {
            // The label is built when the iterator reaches this yield. With the value at 2, the
            // two entries read "Set to 3" and "Set to 1". The labels change only when the actions
            // are enumerated again.
            yield return new DebugAction("Extra Defender Turns: Set to " + (Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.CombatBuildupController.MaxDefenderActionsAfterLaunch + 1), DebugVisibility.Internal, () =>
            {
                // This changes a static field, so the new value holds for every combat, not just
                // this galaxy.
                Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.CombatBuildupController.MaxDefenderActionsAfterLaunch++;
            });
            yield return new DebugAction("Extra Defender Turns: Set to " + (Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.CombatBuildupController.MaxDefenderActionsAfterLaunch - 1), DebugVisibility.Internal, () =>
            {
                Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.CombatBuildupController.MaxDefenderActionsAfterLaunch--;
            });
        }
    }
}
