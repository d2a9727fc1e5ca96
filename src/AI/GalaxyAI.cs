/*
 * Galaxy-level component holding three switches, for AI acting, negotiation and task assignment.
 * All three are turned on when it attaches, and each can be flipped through a debug action.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.AI
{
    /// <summary>
    /// Controls AI options at a galaxy level
    /// </summary>
    [AttachOnCreate( typeof( Galaxy ), false )]
    internal class GalaxyAI : GalaxyComponent, IDebugActionFactory
    {
        public bool IsActingEnabled { get; private set; }

        public bool IsNegotiationEnabled { get; private set; }

        public bool IsAssignmentsEnabled { get; private set; }

        #region GalaxyComponent Lifecycle

        public override void OnAttach()
        {
            IsActingEnabled = true;
            IsNegotiationEnabled = true;
            IsAssignmentsEnabled = true;
        }

        #endregion GalaxyComponent Lifecycle

        /// <summary>
        /// Each label names the state its action switches to. The text is built from the flag's
        /// value when the sequence is enumerated, so callers must enumerate again to see updated
        /// labels.
        /// </summary>
        public IEnumerable<DebugAction> GetDebugActions()
        {
            yield return new DebugAction( "AI: Switch Acting " + ( IsActingEnabled ? "OFF" : "ON" ), () => { IsActingEnabled = !IsActingEnabled; } );
            yield return new DebugAction( "AI: Switch Negotiation " + ( IsNegotiationEnabled ? "OFF" : "ON" ), () => { IsNegotiationEnabled = !IsNegotiationEnabled; } );
            yield return new DebugAction( "AI: Switch Task Assignment " + ( IsAssignmentsEnabled ? "OFF" : "ON" ), () => { IsAssignmentsEnabled = !IsAssignmentsEnabled; } );
        }
    }
}
